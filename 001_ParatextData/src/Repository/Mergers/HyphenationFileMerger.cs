using System.Linq;
using Paratext.Data.TextBoundaries;
using PtxUtils;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Merger for hyphenation lists (hyphen.txt)
	/// </summary>
	public class HyphenationFileMerger : IProjectFileMerger
	{
		/// <summary>
		/// Merge two HyphenationData files and apply the results to the output target.
		/// </summary>
		public void Merge(IProjectFileMergeData mergeData)
		{
			HyphenationData parentData = HyphenationData.Read(mergeData.Parent.Text);
			HyphenationData mineData = HyphenationData.Read(mergeData.Mine.Text);
			HyphenationData theirData = HyphenationData.Read(mergeData.Theirs.Text);

			// use MergeUtils to merge the two files
			var newList = MergeUtils.MergeLists(
				mineData.Entries.Values.ToList(),
				theirData.Entries.Values.ToList(),
				parentData.Entries.Values.ToList(),
				hde => hde.Word,
				ResolveConflict,
				null,
				true,
				MergeUtils.MergeOrderRules.BothPreservePosition);
			// ToDictionary throws if two merged entries share a Word.
			mineData.Entries = newList.ToDictionary(hde => hde.Word);
			mergeData.Mine.Text = HyphenationData.Write(mineData);
		}

		/// <summary>
		/// Resolve any inequalities between individual entries:
		/// 1) Take mine if theirs is missing (or nonexistant)
		/// 2) Take theirs if mine is missing (or nonexistant)
		/// 3) Take theirs unless theirs has Guess set to true.
		/// </summary>
		/// <param name="mine">My version of this keyword's entry</param>
		/// <param name="theirs">Their version of this keyword's entry</param>
		/// <param name="parent">The ancestor version of this keyword's entry</param>
		/// <returns>The preferred entry (matching the rules above)</returns>
		private static HyphenationDataEntry ResolveConflict(HyphenationDataEntry mine,
			HyphenationDataEntry theirs, HyphenationDataEntry parent)
		{
			if (theirs == null)
				return mine;
			if (mine == null)
				return theirs;
			// Theirs wins unless it is marked as a guess. If both are guesses, Mine is kept.
			if (!theirs.Guess)
				return theirs;
			return mine;
		}
	}
}
