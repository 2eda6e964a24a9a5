namespace Paratext.Data.Languages
{
	/// <summary>
	/// A language text is written in, with the font it is shown in.
	/// </summary>
	public interface ILanguage
	{
		/// <summary>The language's id.</summary>
		string Id { get; }

		/// <summary>The name of the font.</summary>
		string FontName { get; }

		/// <summary>The size of the font in points.</summary>
		int FontSize { get; }

		/// <summary>The font's OpenType features.</summary>
		string FontFeatures { get; }

		/// <summary>The language's tag in HTML.</summary>
		string HtmlLang { get; }

		/// <summary>True when written right to left.</summary>
		bool RightToLeft { get; }
	}
}
