namespace Paratext.Data
{
	/// ----------------------------------------------------------------------------
	/// <summary>
	/// Font overriding settings for a writing system for a given project.
	/// </summary>
	/// ----------------------------------------------------------------------------
	public class FontOverrideSettings
	{
		/// <summary>
		/// These are plain public fields with no checks, so any may be null or zero.
		/// </summary>
		public string FontName;
		public int FontSize;
		public string FontFeatures;
		public string HtmlLang;
	}
}
