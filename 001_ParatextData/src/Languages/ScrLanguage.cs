using System;
using System.Collections.Generic;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// The language of a project's text.
	/// </summary>
	public class ScrLanguage : ILanguage
	{
		/// <summary>
		/// Tells which characters of the language form words and which are punctuation.
		/// </summary>
		public CharacterCategorizer CharacterCategorizer { get; } = new CharacterCategorizer();

		/// <summary>The language of the given project's text.</summary>
		public ScrLanguage(ScrText scrText)
		{
			ScrText = scrText;
		}

		/// <summary>The project whose language this is.</summary>
		public ScrText ScrText { get; }

		/// <summary>The language id of the project (setting LanguageIsoCode).</summary>
		public string Id => ScrText.Settings.LanguageID.Id;

		/// <summary>The project's font (setting DefaultFont).</summary>
		public string FontName => ScrText.Settings.GetSetting("DefaultFont", "");

		/// <summary>The project's font size (setting DefaultFontSize, 12).</summary>
		public int FontSize => int.TryParse(ScrText.Settings.GetSetting("DefaultFontSize", "12"), out int size) ? size : 12;

		/// <summary>The font features (setting DefaultFontFeatures).</summary>
		public string FontFeatures => ScrText.Settings.GetSetting("DefaultFontFeatures", "");

		/// <summary>The language's tag in HTML: the language id.</summary>
		public string HtmlLang => Id;

		/// <summary>True when the text is written right to left (setting RightToLeft "T").</summary>
		public bool RightToLeft => ScrText.Settings.GetSetting("RightToLeft", "F") == "T";

		/// <summary>The letters that mark parts of a verse (setting VerseSegments, separated by spaces).</summary>
		public IEnumerable<string> VerseSegmentList =>
			ScrText.Settings.GetSetting("VerseSegments", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		/// <summary>
		/// The character sequences of a text, in order: with <paramref name="includeMarks"/> each
		/// character together with the combining marks that follow it, else each character alone.
		/// </summary>
		public IEnumerable<string> CharacterSequences(string text, bool includeMarks)
		{
			int i = 0;
			while (i < text.Length)
			{
				int start = i++;
				while (includeMarks && i < text.Length && CharacterCategorizer.IsDiacritic(text[i]))
					i++;
				yield return text.Substring(start, i - start);
			}
		}
	}
}
