using System;
using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using Paratext.Data.ProjectComments;
using Paratext.Data.StudyBible;

namespace Paratext.Data.Repository.Mergers
{
	class StudyBibleAdditionsMerger : IProjectFileMerger
	{
		#region Member Data

		private CommentManager _commentManager;
		#endregion

		/// <summary>
		/// Merged reflects the latest version of the mine in the repo when this merge occured
		/// or if it did not exist null ( in which case just send up the mine \o/ ).
		/// This is handled by the caller.
		/// </summary>
		public void Merge(IProjectFileMergeData mergeData)
		{
			StudyBibleAdditions parent = mergeData.Parent.Text.FromXmlString<StudyBibleAdditions>();
			StudyBibleAdditions mine = mergeData.Mine.Text.FromXmlString<StudyBibleAdditions>();
			StudyBibleAdditions theirs = mergeData.Theirs.Text.FromXmlString<StudyBibleAdditions>();

			// Only the modify list is merged; every other field of the file is kept from mine.
			mine.UsfmModifyList = Merge(mergeData, parent.UsfmModifyList, mine.UsfmModifyList,
				theirs.UsfmModifyList);

			mergeData.Mine.Text = Memento.ToXmlString(mine, true, false);
		}


		/// <summary>
		/// Performs basic 3 way merge.
		/// </summary>
		/// <param name="mergeData">Merge data.</param>
		/// <param name="parent">Parent.</param>
		/// <param name="mine">Mine.</param>
		/// <param name="theirs">Theirs.</param>
		protected List<UsfmModify> Merge(IProjectFileMergeData mergeData,
			List<UsfmModify> parent,
			List<UsfmModify> mine,
			List<UsfmModify> theirs)
		{
			var mergeMessages = new List<StudyBibleAdditionsMergeMessage>(); // messages to send back to caller.

			// Exact changes
			var newMine = mine.Where(x => parent.All(y => x.Guid != y.Guid)).ToArray();
			var newTheirs = theirs.Where(x => parent.All(y => x.Guid != y.Guid)).ToArray();
			var deletedMine = parent.Where(x => mine.All(y => x.Guid != y.Guid)).ToList();
			var deletedTheirs = parent.Where(x => theirs.All(y => x.Guid != y.Guid)).ToList();

			// Changed means the Guid is found in the parent but the content differs; Distinct
			// drops repeated copies of the same change.
			var changedTheirs = theirs.Where(x => parent.Any(y => y.Guid == x.Guid && !x.Equals(y))).Distinct(new UsfmModifyEqualityComparer()).ToList();
			var changedMine = mine.Where(x => parent.Any(y => y.Guid == x.Guid && !x.Equals(y))).Distinct(new UsfmModifyEqualityComparer()).ToList();

			// The result starts as a copy of the parent; additions, changes and deletions are then
			// applied in that order.
			var mergedResults = parent.Select(x => x).ToList();
			var newItems = newMine.Concat(newTheirs).ToList();

			// consider we both have a break... then ultimately deleted by both...
			// no changes will be in it since usfmchanged... its kinda like an extra deleted usfmMod
			// so check if any deletions made a change in parent
			var overlappingUsfmMarkers = StudyBibleUtils.GetOverlappingParagraphAttachments(newItems);
			foreach(var overlappingParaAttachment in overlappingUsfmMarkers) {
				// hide by mine && replace by theirs at same verse... seems odd no resolver needed (can be determined)
				// this is the same con that we need to ensure we replace being merged by the select first ... as if they replaced both.
				if(overlappingParaAttachment.Item1.Type == ModificationType.HideParagraph &&
					overlappingParaAttachment.Item2.Any(x => x.Type == ModificationType.ReplaceParagraph)){
					newItems.Remove(overlappingParaAttachment.Item1);
					AddComplexConflictMessage(mergeData, newMine, overlappingParaAttachment, newTheirs);
					continue;
				}
				// hide by mine && hide by theirs maybe on the same or different para one could overlap the other....choose the longest
				if(overlappingParaAttachment.Item1.Type == ModificationType.HideParagraph &&
					overlappingParaAttachment.Item2.All(x => x.Type == ModificationType.HideParagraph)) {
					// Both sides hid the same marker at the same duplicate index: the same hide
					// was added twice, so one copy is dropped and no conflict is reported.
					if (overlappingParaAttachment.Item2.All(x => x.Attachment.UsfmMarker == overlappingParaAttachment.Item1.Attachment.UsfmMarker &&
					                                             x.Attachment.DuplicatesIndexs == overlappingParaAttachment.Item1.Attachment.DuplicatesIndexs)
						&& overlappingParaAttachment.Item2.Any(newItems.Contains) ) {
							newItems.Remove(overlappingParaAttachment.Item1);	
					} else {
						// Marker level is counted as the number of whitespace-separated parts in
						// the marker, e.g. "p q1" gives 2. Single throws if theirs holds more than
						// one overlapping attachment.
						int mineLevel = overlappingParaAttachment.Item1.Attachment.UsfmMarker.Split().Count();
						int theirLevel = overlappingParaAttachment.Item2.Single().Attachment.UsfmMarker.Split().Count();
						// The side whose marker has more parts wins; a tie goes to theirs. The
						// check on newItems keeps the pair from dropping both items when an
						// overlap is reported twice.
						if (theirLevel >= mineLevel && overlappingParaAttachment.Item2.Any(newItems.Contains)) {
							newItems.Remove(overlappingParaAttachment.Item1);
							AddComplexConflictMessage(mergeData, newMine, overlappingParaAttachment, newTheirs);
						}
					}
				}
				// replace by mine && replace by theirs maybe on the same or different para, one should overlap the other....choose the longest
				if(overlappingParaAttachment.Item1.Type == ModificationType.ReplaceParagraph &&
					overlappingParaAttachment.Item2.All(x => x.Type != ModificationType.HideParagraph)) {
					int mineLevel = overlappingParaAttachment.Item1.Attachment.UsfmMarker.Split().Count();
					int theirLevel = overlappingParaAttachment.Item2.Single().Attachment.UsfmMarker.Split().Count();
					// Equal marker levels fall back to the length of the replacement content,
					// again favouring theirs on a tie.
					if(mineLevel == theirLevel) {
						mineLevel = overlappingParaAttachment.Item1.UsfmContent.Length;
						theirLevel = overlappingParaAttachment.Item2.Single().UsfmContent.Length;
					}
					if (theirLevel >= mineLevel && overlappingParaAttachment.Item2.Any(newItems.Contains)) {
						newItems.Remove(overlappingParaAttachment.Item1);
						AddComplexConflictMessage(mergeData, newMine, overlappingParaAttachment, newTheirs);
					}
				}
			}

			mergedResults.AddRange(newItems);

			// Items both sides changed under the same Guid. When theirs holds several versions of
			// one Guid, the one with the greatest content in ordinal-descending order is compared.
			var notToPropagate =
				changedMine.Where(x => changedTheirs.Any(y => y.Guid == x.Guid))
					.Select(x => new { Guid = x.Guid, mineDuplicate = x, theirsDuplicate = changedTheirs.Where(y => y.Guid == x.Guid).OrderByDescending(z => z.UsfmContent).First() }).ToArray();

			foreach (var conflict in notToPropagate)
			{
				var parentText = parent.First(x => x.Guid == conflict.Guid).UsfmContent;
				var mineDelta = StringUtils.LevenshteinDistance(parentText, conflict.mineDuplicate.UsfmContent);
				var theirDelta = StringUtils.LevenshteinDistance(parentText, conflict.theirsDuplicate.UsfmContent);
				// Ties go to theirs: mine is kept only when its edit distance from the parent is
				// strictly larger, e.g. parent "abc", mine "abXY" (2) vs theirs "abX" (1) keeps
				// mine.
				var propagateMine = mineDelta > theirDelta;
				mergeMessages.Add(new StudyBibleAdditionsMergeMessage(conflict.mineDuplicate,
					conflict.theirsDuplicate,
					propagateMine, false));

				// remove one of the pair from the changes lists
				if (propagateMine)
					changedTheirs.Remove(conflict.theirsDuplicate);
				else
					changedMine.Remove(conflict.mineDuplicate);
			}

			// A change by mine wins over a deletion by theirs: the item is dropped from
			// deletedTheirs, so the later removal pass leaves it in the results.
			var deletedAndModifiedConflicts =
				deletedTheirs.Where(x => changedMine.Any(y => y.Guid == x.Guid))
					.ToArray();
			foreach (UsfmModify deletedAndModifiedConflict in deletedAndModifiedConflicts)
			{
				deletedTheirs.Remove(deletedAndModifiedConflict);
				mergeMessages.Add(new StudyBibleAdditionsMergeMessage(changedMine.Single(x => x.Guid == deletedAndModifiedConflict.Guid),
					null,
					true, false));
			}
			// Likewise a change by theirs wins over a deletion by mine.
			deletedAndModifiedConflicts =
				deletedMine.Where(x => changedTheirs.Any(y => y.Guid == x.Guid))
					.ToArray();
			foreach (UsfmModify deletedAndModifiedConflict in deletedAndModifiedConflicts)
			{
				deletedMine.Remove(deletedAndModifiedConflict);
				mergeMessages.Add(new StudyBibleAdditionsMergeMessage(null,
					changedTheirs.Single(x => x.Guid == deletedAndModifiedConflict.Guid),
					false, false));
			}
			// Must run after the conflict loops have removed each losing duplicate, so each Guid
			// is replaced at most once per side; First throws if a changed Guid is missing from
			// the results.
			foreach (UsfmModify changed in changedMine.Concat(changedTheirs))
			{
				UsfmModify toReplace = mergedResults.First(x => x.Guid == changed.Guid);
				mergedResults.Remove(toReplace);
				mergedResults.Add(changed);
			}
			// A deletion made by both sides still gets a message, though nothing conflicts.
			foreach (UsfmModify duplicate in deletedMine.Intersect(deletedTheirs))
			{
				mergeMessages.Add(new StudyBibleAdditionsMergeMessage(duplicate));
			}
			// Deletions run last, so any Guid deleted by either side is taken out of the results
			// even if it was re-added by the replace loop above. ToArray copies the matches before
			// removal so the list is not changed while it is enumerated.
			foreach (UsfmModify deleted in deletedMine.Union(deletedTheirs)
				.SelectMany(
					deleted => mergedResults.Where(x => x.Guid == deleted.Guid)).ToArray())
			{
				mergedResults.Remove(deleted);
			}
			CreateNotesFromMergeMessages(mergeData, mergeData.Mine.ScrText, mergeMessages);
			mergeData.MergeMessages.AddRange(mergeMessages);
			return mergedResults;
		}

		private void CreateNotesFromMergeMessages(IProjectFileMergeData mergeData,
			ScrText scrText,
			IEnumerable<StudyBibleAdditionsMergeMessage> mergeMessages)
		{
			// The comment manager is loaded once and reused across merges by this instance.
			if (_commentManager == null) {
				_commentManager = CommentManager.Get(scrText);
				_commentManager.Load();
			}

			var comments =
				mergeMessages.Select(x => x.GetComment(mergeData, scrText.User))
					.Where(x => x != null);
			foreach (Comment comment in comments) {
				_commentManager.AddComment(comment);
			}

			if (_commentManager != null)
				_commentManager.Save(true);
		}

		private static void AddComplexConflictMessage(IProjectFileMergeData mergeData, UsfmModify[] newMine,
			Tuple<UsfmModify, IEnumerable<UsfmModify>> overlappingParaAttachment, UsfmModify[] newTheirs) {
			// Reference equality decides which side the first item came from; the other side's
			// item is used for whichever side is null.
			var inMine = newMine.FirstOrDefault(x => x == overlappingParaAttachment.Item1);
			var inTheirs = newTheirs.FirstOrDefault(x => x == overlappingParaAttachment.Item1);
			var other = overlappingParaAttachment.Item2.Single();
			mergeData.MergeMessages.Add(new StudyBibleAdditionsMergeMessage(inMine ?? other, inTheirs ?? other,
				inMine == null, true));
		}
	}
}
