using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// The Canons.xml data file
	/// </summary>
	[System.Xml.Serialization.XmlRoot("Canons")]
	public class CanonsData
	{
		/// <summary>The next Id in the sequence of unique canon Ids our project</summary>
		[System.Xml.Serialization.XmlAttribute] public int NextId = 1;

		/// <summary>List of custom canons.</summary>
		[System.Xml.Serialization.XmlElement("Canon")]
		public List<CustomCanon> Canons = new List<CustomCanon>();

		/// <summary>The canon flagged as the default, or null if none is flagged</summary>
		[System.Xml.Serialization.XmlIgnore]
		public CustomCanon DefaultCanon
		{
			// If several canons are flagged, the first in list order wins.
			get { return Canons.FirstOrDefault(c => c.Default); }
		}
	}

	/// ------------------------------------------------------------------------------------
	public static class CanonsDataServices
	{
		/// <summary>
		/// If no canon is flagged as the default, but some exists, mark the first one as
		/// the default.
		/// </summary>
		public static void MakeOneDefault(CanonsData canonsData)
		{
			// An empty list is left alone. An existing default is never changed, even when more
			// than one canon is flagged.
			if (!canonsData.Canons.Any(c => c.Default) && canonsData.Canons.Count > 0)
				canonsData.Canons[0].Default = true;
		}

		/// <summary>
		/// Save data to Canons.xml file
		/// </summary>
		public static CanonsFile SaveDataToCanonsFile(ScrText scrText, CanonsData canonsData)
		{
			// Normalising first guarantees that a non-empty saved file always has at least one
			// default canon.
			MakeOneDefault(canonsData);
			var canonsFile = CanonsFile.Get(scrText);
			canonsFile.Data = canonsData;
			canonsFile.Save();
			return canonsFile;
		}

		/// <summary>
		/// Get the set of currently canonical books for a project.
		/// </summary>
		/// <remarks>
		/// This gets the canonical books among the included books in all canons without
		/// taking into account the difference between central books and
		/// regular books.
		/// </remarks>
		public static BookSet GetCanonicals(CanonsData canonsData)
		{
			// Null canon data gives an empty set. A book selected in several canons is added
			// repeatedly, and the set keeps it once.
			IEnumerable<int> bookNums = canonsData?.Canons.Select(c => c.BookSet)
				.SelectMany(bs => bs.SelectedBookNumbers).Where(Canon.IsCanonical) ?? new List<int>();
			BookSet books = new BookSet();
			foreach (int bookNum in bookNums)
				books.Add(bookNum);
			return books;
		}

		/// <summary>
		/// Get the set of books that are not currently canonical for a project.
		/// </summary>
		/// <remarks>
		/// This gets the non-canonical books among the included books in all canons without
		/// taking into account the difference between central books and
		/// regular books.
		/// </remarks>
		public static BookSet GetNonCanonicals(CanonsData canonsData)
		{
			// This mirrors GetCanonicals with the filter inverted, so together the two sets split
			// every selected book.
			IEnumerable<int> bookNums = canonsData?.Canons.Select(c => c.BookSet)
				.SelectMany(bs => bs.SelectedBookNumbers).Where(bn => !Canon.IsCanonical(bn)) ?? new List<int>();
			BookSet books = new BookSet();
			foreach (int bookNum in bookNums)
				books.Add(bookNum);
			return books;
		}
	}
}
