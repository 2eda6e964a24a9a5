using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Extension providing functions that expose this app's localized book IDs
	/// </summary>
	public static class CanonX
	{
		/// <summary>
		/// Gets localized Scripture book ID string (ex. "GEN", "EXO").
		/// </summary>
		public static string BookNumberToLocalizedId(int number)
		{
			var id = Canon.BookNumberToId(number);
			// Localized versions of these books are bundled into the application
			if (!Localizer.Default.LanguageId.StartsWith("zh", StringComparison.Ordinal))
			{
				return Localizer.Default[
					new LocKey("LocalizedId." + id, id)];
			}

			// in chinese we will show the localized name instead of the id
			return Localizer.Default[
				new LocKey("Book." + id, id)].Split('-')[0].Split('（')[0].Trim();
		}

		/// <summary>
		/// Gets localized Scripture book name string (ex. "Genesis", "Exodus").
		/// </summary>
		/// <remarks>Do NOT use Pt9BookNames for this purpose -- it isn't updated
		/// with the appropriate language.</remarks>
		public static string BookIdToName(string id)
		{
			return Localizer.Str(CreateBookLocKey(id));
		}

		/// <summary>
		/// Gets localized Scripture book name string (ex. "Genesis", "Exodus").
		/// </summary>
		public static string BookNumberToName(int number)
		{
			return BookIdToName(Canon.BookNumberToId(number));
		}

		/// <summary>
		/// Gets Scripture book number from localized book name.
		/// </summary>
		/// <param name="name">The localized book name.</param>
		public static int BookNameToNumber(string name)
		{
			// Returns 0 when no book name matches, since FirstOrDefault gives the int default.
			return Canon.AllBookNumbers.FirstOrDefault(bookNum =>
				name.Equals(BookNumberToName(bookNum), StringComparison.OrdinalIgnoreCase));
		}

		private static NetLoc.LocKey CreateBookLocKey(string id)
		{
			return new LocKey("Book." + id, Canon.BookIdToEnglishName(id));
		}

		/// <summary>
		/// Include all possible localization keys used by BookNumberToLocalizedId
		/// </summary>
		[Localize]
		private static List<LocKey> LocalizedIdLocKeys()
		{
			// Exists so the localization tooling can find every book name key; it is not called at
			// runtime here.
			return Canon.AllBookIds.Select(CreateBookLocKey).ToList();
		}

		public static readonly BookSet NonCanonicalBooks = new BookSet(Canon.NonCanonicalIds.Select(i => Canon.BookIdToNumber(i)));

		/// <summary>
		/// Checks if a given book supports periph markers
		/// </summary>
		public static bool BookSupportsPeriphMarkers(int bookNum)
		{
			// Only FRT, BAK, INT and OTH allow periph markers.
			return bookSupportingPeriph.Contains(Canon.BookNumberToId(bookNum));
		}

		private static string[] bookSupportingPeriph = {
			"FRT", "BAK", "INT", "OTH"
		};
	}
}
