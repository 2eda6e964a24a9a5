/*
 * Adapts an internal language object to the plugin interfaces for both language and font, reading
 * every value from it on each access; Font hands back this same wrapper.
 */
using Paratext.Data.Languages;
using Paratext.PluginInterfaces;
using PtxUtils;
using System;
using SIL.WritingSystems;
using IFont = Paratext.PluginInterfaces.IFont;
using ILanguage = Paratext.PluginInterfaces.ILanguage;

namespace Paratext.Data.Plugins
{
	internal class LanguageWrapper : ILanguage, IFont
	{
		#region Data members
		protected readonly Paratext.Data.Languages.ILanguage language;
		#endregion

		#region Constructor
		public LanguageWrapper(Paratext.Data.Languages.ILanguage language)
		{
			this.language = language;
		}
		#endregion

		#region IFont
		public string FontFamily => language.FontName;

		public float Size => language.FontSize;

		public string Language => language.HtmlLang;

		public string Features => language.FontFeatures;

		public bool Equals(IFont other)
		{
			if (other == null)
				return false;

			// Font name, size and features must match exactly, while the language tag is compared
			// ignoring case, so "en" equals "EN".
			return FontFamily == other.FontFamily && Size == other.Size &&
				string.Equals(Language, other.Language, StringComparison.OrdinalIgnoreCase) &&
				Features == other.Features;
		}
		#endregion

		#region ILanguage
		public string Id => language.Id;

		public IFont Font => this;

		public bool IsRtoL => language.RightToLeft;

		public bool Equals(ILanguage other)
		{
			// Font settings play no part here; only Id and text direction are compared.
			return other != null && Id == other.Id && IsRtoL == other.IsRtoL;
		}
		#endregion
	}
}
