using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PtxUtils;
using Paratext.Data.Languages;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// An implementation of <see cref="IProjectLanguage"/> that wraps a Paratext
	/// <see cref="ScrLanguage"/>.
	/// </summary>
	internal class ScrLanguageWrapper : LanguageWrapper, IProjectLanguage
	{
		[ExcludeFromCodeCoverage]
		private ScrLanguage ScrLanguage => (ScrLanguage)language;

		/// <summary>
		/// Initializes a new instance of the <see cref="ScrLanguageWrapper"/> class.
		/// </summary>
		public ScrLanguageWrapper(ScrLanguage language) : base (language)
		{
		}

		/// <summary>
		/// Gets a regular expression for matching words in this language.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public string WordMatchRegex => ScrLanguage.CharacterCategorizer.WordRegex;

		/// <summary>Gets a comparer for strings in this language.</summary>
		[ExcludeFromCodeCoverage]
		public IComparer<string> StringComparer => ParatextStringCollator.CreateStringCollator(
			ScrLanguage.ScrText, false);

		/// <summary>
		/// Gets an object containing information about quotation marks in this language.
		/// </summary>
		public IQuotationMarkInfo QuotationMarkInfo
		{
			get
			{
				// Settings that fail to build a QuotationMarkInformation are caught with the
				// message "Invalid quote settings" instead of throwing to the add-on; a new
				// instance is built on every read.
				return ErrorUtils.IgnoreErrors("Invalid quote settings",
					() => new QuotationMarkInformation(ScrLanguage.ScrText), true);
			}
		}
	}
}
