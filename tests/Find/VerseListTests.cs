/*
 * Saves a verse list to a text file, reads it back, merges it into a list in another
 * versification, then saves that list as XML and removes items again. References are compared only
 * as strings, so an assertion fails when an item is mapped to the wrong verse, duplicated, or
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data.Find;
using SIL.Scripture;
using Xunit;

namespace Tests.Find
{
	/// <summary>
	/// Verse lists saved as text and as XML and read back, and combined across versifications.
	/// </summary>
	public class VerseListTests
	{
		/// <summary>
		/// Every item gets the text "at " plus its reference, so items can be compared through
		/// ToString after a round trip.
		/// </summary>
		static VerseListItemCollection List(ScrVers versification, params string[] references)
		{
			var list = new VerseListItemCollection();
			foreach (string reference in references)
				list.List.Add(new VerseListItem(new VerseRef(reference, versification), "at " + reference, VerseListItemType.Information));
			return list;
		}

		static string Refs(VerseListItemCollection list) => string.Join(", ", list.List.Select(i => i.VerseReference.ToString()));

		[Fact]
		public void ListSavedAsTextAndXmlReadsBackAndCombinesAcrossVersifications()
		{
			// The folder name uses a fresh GUID so that parallel or repeated runs do not share
			// files, and the finally block removes it.
			string folder = Path.Combine(Path.GetTempPath(), "vl" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// GEN 32:1 and 32:2 in Original are GEN 31:55 and 32:1 in English.
				VerseListItemCollection original = List(ScrVers.Original, "GEN 32:1", "GEN 32:2");
				original.HeaderText = "Found\nhere";
				string text = Path.Combine(folder, "list.txt");
				original.Save(text);
				// The text format starts with a Versification line, then the header with its
				// newline written as the two characters \n, then one line per item holding the
				// reference and its text.
				Assert.Equal(new[] { "Versification=Original", "#Header=Found\\nhere", "GEN 32:1 at GEN 32:1" }, File.ReadLines(text).Take(3));
				VerseListItemCollection fromText = VerseListItemCollection.Get(text);
				Assert.Equal("Found\nhere", fromText.HeaderText);
				// The versification comes back from the file's first line, not from the reader's
				// default.
				Assert.Equal(ScrVers.Original, fromText.FirstValidVerseRef().Value.Versification);
				Assert.Equal(original.List.Select(i => i.ToString()), fromText.List.Select(i => i.ToString()));

				VerseListItemCollection english = List(ScrVers.English, "GEN 1:1", "GEN 31:55");
				// GEN 32:1 in Original maps to GEN 31:55 in English, which is already in the list
				// and is not added twice. GEN 32:2 maps to GEN 32:1 and is added, which gives
				// three items.
				english.AddToList(fromText);
				Assert.Equal("GEN 1:1, GEN 31:55, GEN 32:1", Refs(english));

				string xml = Path.Combine(folder, "list.xml");
				// This time the file name ends in .xml, and the list read back still gives the
				// same items and English versification.
				english.Save(xml);
				VerseListItemCollection fromXml = VerseListItemCollection.Get(xml);
				Assert.Equal(english.List.Select(i => i.ToString()), fromXml.List.Select(i => i.ToString()));
				Assert.Equal(ScrVers.English, fromXml.FirstValidVerseRef().Value.Versification);

				// The item to remove is given in Original versification and matches English GEN
				// 32:1, which shows that removal also maps references between versifications.
				fromXml.RemoveFromList(List(ScrVers.Original, "GEN 32:2"));
				Assert.Equal("GEN 1:1, GEN 31:55", Refs(fromXml));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
