namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// Use a pair of QuoteMarks values to specify either a begin quote or an end quote.
	/// </summary>
	public struct QuoteMarks
	{
		/// <summary>
		/// Indicates that quotes are not set or in use.
		/// </summary>
		public const string NoQuotesSet = "none";

		/// <summary>
		/// Gets the first quote mark.
		/// </summary>
		public readonly string Begin;

		/// <summary>
		/// Gets the end quote mark.
		/// </summary>
		public readonly string End;

		/// <summary>
		/// Gets the alternative begin quote mark.
		/// </summary>
		public readonly string AltBegin;

		/// <summary>
		/// Gets the alternative end quote mark.
		/// </summary>
		public readonly string AltEnd;

		/// <summary>
		/// Constructs quote marks from a setting string holding the begin mark (with optional |alternative),
		/// optionally followed by a space and the end mark (with optional |alternative).
		/// </summary>
		public QuoteMarks(string settingStr)
		{
			// Splits on single spaces only, so "« »" gives Begin "«" and End "»"; extra spaces
			// yield empty entries, and only the first two are used.
			var quotes = settingStr.Split(' ');
			SeparateAlt(quotes[0], out Begin, out AltBegin);
			// With no space the end marks stay empty, which makes ToString emit only the begin
			// part and round-trip the same text.
			if (quotes.Length > 1)
				SeparateAlt(quotes[1], out End, out AltEnd);
			else
				End = AltEnd = "";
		}

		/// <summary>
		/// Constructs quote marks from a begin mark and an end mark, each with an optional |alternative.
		/// </summary>
		public QuoteMarks(string beginMarkWithOptionalAlt, string endMarkWithOptionalAlt)
		{
			SeparateAlt(beginMarkWithOptionalAlt, out Begin, out AltBegin);
			SeparateAlt(endMarkWithOptionalAlt, out End, out AltEnd);
		}

		/// <summary>
		/// Gets a value indicating whether quote marks have alternates.
		/// </summary>
		public bool HasAlternate => AltBegin.Length > 0;

		/// <summary>
		/// Gets a value indicating whether the Begin quote mark is set.
		/// </summary>
		public bool IsSet => Begin.Length > 0;

		/// <summary>
		/// Gets a value indicating whether quote marks have long quotes.
		/// </summary>
		public bool HasLongQuote => Begin.Length > 1 ||
									AltBegin.Length > 1 ||
									End.Length > 1 ||
									AltEnd.Length > 1;

		/// <summary>
		/// Returns the begin quote mark with its alternative, if any.
		/// </summary>
		public string BeginWithAlt => AltBegin.Length > 0 ? Begin + "|" + AltBegin : Begin;

		/// <summary>
		/// Returns the end quote mark with its alternative, if any.
		/// </summary>
		public string EndWithAlt => AltEnd.Length > 0 ? End + "|" + AltEnd : End;

		/// <summary>
		/// ToString returns a form almost exactly the same as the "keystrokes" screen accepts,
		/// that is, starting with the Open then a space and including the Close, such as begin|begin-alt end|end-alt
		/// </summary>
		public override string ToString()
		{
			// Omits the trailing space when there is no end mark, so "«|‹" round-trips without
			// change.
			return EndWithAlt.Length > 0 ? BeginWithAlt + " " + EndWithAlt : BeginWithAlt;
		}

		/// <summary>
		/// Returns whether a '|' was present, even when the text after it is empty; ContinuerMarks
		/// relies on this to tell "no alt" from "blank alt".
		/// </summary>
		internal static bool SeparateAlt(string markWithOptionalAlt, out string mark, out string altMark)
		{
			// Splits at the first '|', so "a|b|c" gives mark "a" and alt "b|c".
			int barIndex = markWithOptionalAlt.IndexOf('|');
			if (barIndex == -1)
			{
				mark = markWithOptionalAlt.Trim();
				altMark = "";
				return false;
			}
			mark = markWithOptionalAlt.Substring(0, barIndex).Trim();
			altMark = markWithOptionalAlt.Substring(barIndex + 1).Trim();
			return true;
		}
	}
}
