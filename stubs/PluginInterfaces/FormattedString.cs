// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A span of text with its format and language.
	/// </summary>
	public sealed class FormattedString
	{
		/// <summary>Creates a span.</summary>
		public FormattedString(string text, FormatFlags style, ILanguage language)
		{
			Text = text;
			Style = style;
			Language = language;
		}

		/// <summary>The text.</summary>
		public string Text { get; }

		/// <summary>The format.</summary>
		public FormatFlags Style { get; }

		/// <summary>The language; null for none.</summary>
		public ILanguage Language { get; }
	}
}
