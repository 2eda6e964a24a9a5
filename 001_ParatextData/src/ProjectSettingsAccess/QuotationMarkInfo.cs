namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// The quotation marks of a project, read from its settings: QuotationMarks,
	/// InnerQuotationMarks and InnerInnerQuotationMarks (each "begin end", each mark with an
	/// optional |alternative; "none" when quotation marks are not in use), QuotationContinuer,
	/// InnerQuotationContinuer and InnerInnerQuotationContinuer (the level's begin mark when not
	/// set), and QuotationCloserClosesAllLevels ("T" or "F").
	/// </summary>
	public class QuotationMarkInfo
	{
		/// <summary>
		/// Reads the quotation marks of <paramref name="settings"/>. When
		/// <paramref name="validate"/>, a set level without a closing mark, or with the same
		/// opening mark as the level outside it, throws an <see cref="InvalidQuoteSettingsException"/>;
		/// when <paramref name="requireQuotes"/>, so do quotation marks that are not set.
		/// </summary>
		public QuotationMarkInfo(ProjectSettings settings, bool validate, bool requireQuotes)
		{
			Quotes = ReadQuotes(settings, "QuotationMarks");
			InnerQuotes = ReadQuotes(settings, "InnerQuotationMarks");
			InnerInnerQuotes = ReadQuotes(settings, "InnerInnerQuotationMarks");
			Continuer = new ContinuerMarks(settings.GetSetting("QuotationContinuer", ""), Quotes.Begin);
			InnerContinuer = new ContinuerMarks(settings.GetSetting("InnerQuotationContinuer", ""), InnerQuotes.Begin);
			InnerInnerContinuer = new ContinuerMarks(settings.GetSetting("InnerInnerQuotationContinuer", ""),
				InnerInnerQuotes.Begin);
			QuoteClosesAllQuoteLevels = settings.GetSetting("QuotationCloserClosesAllLevels", "F") == "T";

			if (requireQuotes && !Quotes.IsSet)
				throw new InvalidQuoteSettingsException("Quotation marks are not in use", true);
			if (validate)
			{
				CheckLevel(Quotes, new QuoteMarks(""), "Quotation marks");
				CheckLevel(InnerQuotes, Quotes, "Inner quotation marks");
				CheckLevel(InnerInnerQuotes, InnerQuotes, "Inner-inner quotation marks");
			}
		}

		/// <summary>The outer quotation marks.</summary>
		public QuoteMarks Quotes { get; }

		/// <summary>The quotation marks inside <see cref="Quotes"/>.</summary>
		public QuoteMarks InnerQuotes { get; }

		/// <summary>The quotation marks inside <see cref="InnerQuotes"/>.</summary>
		public QuoteMarks InnerInnerQuotes { get; }

		/// <summary>The continuer of the outer quotation marks.</summary>
		public ContinuerMarks Continuer { get; }

		/// <summary>The continuer of the inner quotation marks.</summary>
		public ContinuerMarks InnerContinuer { get; }

		/// <summary>The continuer of the inner-inner quotation marks.</summary>
		public ContinuerMarks InnerInnerContinuer { get; }

		/// <summary>True when the closing mark of the outer quotation closes all levels.</summary>
		public bool QuoteClosesAllQuoteLevels { get; }

		/// <summary>
		/// True when a paragraph of style <paramref name="inParagraphStyle"/> inside a quotation
		/// starts with a continuer: quotation marks are in use and neither it nor the previous
		/// paragraph is a heading. The previous style is null after an implicit chapter or book
		/// heading; without a <paramref name="stylesheet"/> only that counts as a heading, with
		/// one, so does any title or section style.
		/// </summary>
		public bool IsContinuerRequired(string inParagraphStyle, string previousParagraphStyle, ScrStylesheet stylesheet)
		{
			if (!Quotes.IsSet || previousParagraphStyle == null)
				return false;
			return stylesheet == null || (!IsHeading(stylesheet, inParagraphStyle) && !IsHeading(stylesheet, previousParagraphStyle));
		}

		private static bool IsHeading(ScrStylesheet stylesheet, string style)
		{
			ScrTextType type = stylesheet.GetTag(style).TextType;
			return type == ScrTextType.scTitle || type == ScrTextType.scSection;
		}

		private static QuoteMarks ReadQuotes(ProjectSettings settings, string name)
		{
			string value = settings.GetSetting(name, "");
			return new QuoteMarks(value == QuoteMarks.NoQuotesSet ? "" : value);
		}

		private static void CheckLevel(QuoteMarks level, QuoteMarks outer, string levelName)
		{
			if (!level.IsSet)
				return;
			if (level.End.Length == 0)
				throw new InvalidQuoteSettingsException(levelName + " have no closing mark");
			if (level.Begin == outer.Begin)
				throw new InvalidQuoteSettingsException(levelName + " open with the same mark as the level outside them");
		}
	}
}
