using System;
using System.Collections.Generic;
using System.Globalization;

namespace Paratext.Data
{
	/// <summary>
	/// Makes string comparers that sort in the order of a project's language.
	/// </summary>
	public static class ParatextStringCollator
	{
		/// <summary>
		/// A comparer that sorts strings by the rules of the project's language (the invariant
		/// culture when the language is not known), ignoring case when ignoreCase is set.
		/// </summary>
		public static IComparer<string> CreateStringCollator(ScrText scrText, bool ignoreCase)
		{
			CultureInfo culture = CultureInfo.InvariantCulture;
			string languageId = scrText?.Settings.LanguageID?.Id;
			if (!string.IsNullOrEmpty(languageId))
			{
				try
				{
					culture = CultureInfo.GetCultureInfo(languageId);
				}
				catch (CultureNotFoundException)
				{
					// An unknown language sorts by the invariant culture.
				}
			}
			return StringComparer.Create(culture, ignoreCase);
		}
	}
}
