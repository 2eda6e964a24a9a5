/*
 * Turns a basic check type into a display name by testing it against the CheckType values one at a
 * time. The first match returns that value's string from the localizer, and any value with no test
 * gets one catch-all string.
 */
using JetBrains.Annotations;
using PtxUtils;
using System.Diagnostics.CodeAnalysis;

namespace Paratext.Data.Checking
{
	/// <summary>
	/// Extension methods for the CheckType Enum
	/// </summary>
	[UsedImplicitly]
	public static class CheckTypeExtensions
	{
		/// <summary>
		/// Gets a localized string for a CheckType.
		/// </summary>
		/// <param name="checkType">A check type Enum</param>
		/// <returns>Localized string for the check type name</returns>
		[ExcludeFromCodeCoverage]
		public static string ToLocalizedString(this Enum<CheckType> checkType)
		{
			// Each value has exactly one test here and the first match returns, so the order of
			// the tests does not change any result.
			if (checkType == CheckType.ChapterVerse)
				return NetLoc.Localizer.Str("CheckType_1", "Chapter/Verse Numbers");
			if (checkType == CheckType.Capitalization)
				return NetLoc.Localizer.Str("CheckType_2", "Capitalization");
			if (checkType == CheckType.Character)
				return NetLoc.Localizer.Str("CheckType_3", "Characters");
			if (checkType == CheckType.Marker)
				return NetLoc.Localizer.Str("CheckType_4", "Markers");
			if (checkType == CheckType.MatchedPairs)
				return NetLoc.Localizer.Str("CheckType_5", "Unmatched Pairs of Punctuation");
			if (checkType == CheckType.Numbers)
				return NetLoc.Localizer.Str("CheckType_6", "Numbers");
			if (checkType == CheckType.ParagraphFinalPunctuation)
				return NetLoc.Localizer.Str("CheckType_7", "Markers missing final punctuation");
			if (checkType == CheckType.Punctuation)
				return NetLoc.Localizer.Str("CheckType_8", "Punctuation");
			if (checkType == CheckType.Quotation)
				return NetLoc.Localizer.Str("CheckType_9", "Quotations");
			if (checkType == CheckType.QuotedText)
				return NetLoc.Localizer.Str("CheckType_10", "Footnote quotes");
			if (checkType == CheckType.Reference)
				return NetLoc.Localizer.Str("CheckType_11", "References");
			if (checkType == CheckType.QuotationTypes)
				return NetLoc.Localizer.Str("CheckType_12", "Quotation types");
			if (checkType == CheckType.RepeatedWord)
				return NetLoc.Localizer.Str("CheckType_13", "Repeated Words");
			if (checkType == CheckType.Schema)
				return NetLoc.Localizer.Str("CheckType_14", "Schema");
			// None, MixedCapitalization, SentenceFinalCapitalization and StylesCapitalization have
			// no test above. They, like any other unlisted value, end up here and get the
			// CheckType_15 string.
			return NetLoc.Localizer.Str("CheckType_15", "Unrecognized Basic Check");
		}
	}
}
