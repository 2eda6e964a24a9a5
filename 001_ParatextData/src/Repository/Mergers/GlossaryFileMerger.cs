using System;
using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Implements the file merger for Glossary files.
	/// </summary>
	public class GlossaryFileMerger : IProjectFileMerger
	{
		/// <summary>
		/// Merge the data in the specified merge data.
		/// </summary>
		/// <param name="mergeData">The merge data.</param>
		public void Merge(IProjectFileMergeData mergeData)
		{
			ScrText scrText = mergeData.Mine.ScrText;
			// Any chapter-split failure or chapter-count mismatch is settled by taking a whole
			// side, never by merging chapters of different counts.
			if (!ScrText.TrySplitIntoChapters(mergeData.Mine.Text, out List<string> mineChapters))
			{
				// Mine is invalid, use theirs
				mergeData.Mine.Text = mergeData.Theirs.Text;
				return;
			}
			// Theirs is kept out when it has fewer chapters than Mine, so Mine stays unchanged.
			if (!ScrText.TrySplitIntoChapters(mergeData.Theirs.Text, out List<string> theirsChapters)
				|| theirsChapters.Count < mineChapters.Count)
			{
				// Theirs is invalid or has fewer chapters than mine
				return;
			}
			if (mineChapters.Count < theirsChapters.Count)
			{
				// Mine has fewer chapters than theirs
				mergeData.Mine.Text = mergeData.Theirs.Text;
				return;
			}
			// Mine and Theirs are valid and have the same number of chapters

			// If the parent is missing or invalid or has a different number of chapters than mine,
			// treat it as empty data.
			if (!ScrText.TrySplitIntoChapters(mergeData.Parent.Text, out List<string> parentChapters)
				|| parentChapters.Count != mineChapters.Count)
			{
				// An empty parent makes every keyword look newly added, so entries present on only
				// one side are kept.
				parentChapters = new List<string>();
			}

			// Must have same number of chapters now to merge
			var newLength = Math.Max(mineChapters.Count, theirsChapters.Count);
			List<string> newChapters = new List<string>(newLength);
			for (int i = 0; i < newLength; i++)
			{
				var mineGlo = new GlossaryParserForMerge(scrText, i < mineChapters.Count ? mineChapters[i] : "");
				var theirsGlo = new GlossaryParserForMerge(scrText, i < theirsChapters.Count ? theirsChapters[i] : "");
				var parentGlo = new GlossaryParserForMerge(scrText, i < parentChapters.Count ? parentChapters[i] : "");

				List<GlossaryParser.GlossaryEntry> mergedList = MergeUtils.MergeLists(
					mineGlo.Entries, theirsGlo.Entries,
					parentGlo.Entries,
					entry => entry.Keyword,
					ResolveConflict,
					new GlossaryParser.CompareGlossaryEntries(scrText));
				// no good way to test resolvedConflict in this available context; doesn't really matter to us
				// since we are _only_ merging the Glossary usfm. Everything else will not change.
				newChapters.Add(string.Join("", mergedList.SelectMany(ge => ge.EntryParaUsfm)));
			}
			// Entries are rebuilt only from each entry's paragraph USFM, so the text is normalised
			// afterwards for the book.
			mergeData.Mine.Text = UsfmToken.NormalizeUsfm(mergeData.Mine.ScrText, mergeData.Mine.BookNum, string.Join("", newChapters));
		}

		private static GlossaryParser.GlossaryEntry ResolveConflict(GlossaryParser.GlossaryEntry mine,
			GlossaryParser.GlossaryEntry theirs, GlossaryParser.GlossaryEntry parent)
		{
			// Theirs is taken whenever it exists, including when Mine is null or when both changed
			// the entry.
			if (mine != null && theirs == null)
				return mine;
			return theirs;
		}

		/// <summary>
		/// Glossary parser which can provide the entries in the glossary
		/// </summary>
		private sealed class GlossaryParserForMerge : GlossaryParser
		{
			public GlossaryParserForMerge(ScrText scrText, string glossaryBookUsfm) :
				base(scrText, UsfmToken.Tokenize(scrText,
					Canon.BookIdToNumber("GLO"), glossaryBookUsfm))
			{
			}

			public List<GlossaryEntry> Entries => glossaryMap.Values.ToList();
		}
	}
}
