using PtxUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using Paratext.Data.UsfmDiff;
using SIL.Scripture;

namespace Paratext.Data.Repository.Mergers
{
	class BookFileMerger : IProjectFileMerger
	{
		private readonly ParatextUser userForConflictNotes;
		private CommentManager commentManager;

		public BookFileMerger(ParatextUser userForConflictNotes)
		{
			this.userForConflictNotes = userForConflictNotes;
		}

		public void Merge(IProjectFileMergeData mergeData)
		{
			if (mergeData.Mine.ScrText == null)
				throw new ArgumentException("mergeData.Mine.ScrText cannot be null");

			ScrText scrText = mergeData.Mine.ScrText;
			// Mine, theirs and the optional parent get the same NBSP handling so that spacing
			// differences alone do not count as changes.
			mergeData.Mine.Text = scrText.FixNBSP(mergeData.Mine.Text);
			mergeData.Theirs.Text = scrText.FixNBSP(mergeData.Theirs.Text);
			if (mergeData.Parent != null)
				mergeData.Parent.Text = scrText.FixNBSP(mergeData.Parent.Text);

			try
			{
				MergeInternal(mergeData);
			}
			finally
			{
				// Saved in finally so conflict notes recorded before an exception are still
				// written; nothing is saved if no conflict was recorded.
				commentManager?.Save();
			}
		}

		private void MergeInternal(IProjectFileMergeData mergeData)
		{
			int bookNum = mergeData.Mine.BookNum;
			ScrText scrText = mergeData.Mine.ScrText;
			List<Chapter> mineChapters;
			try
			{
				mineChapters = SplitIntoChapters(scrText, bookNum, mergeData.Mine.Text);
			}
			catch (ChapterizationException ce)
			{
				RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " 1:0",
					string.Format("Error reading {0}'s copy of book. Kept {1}'s version: {2}",
					mergeData.MyName, mergeData.TheirName,
					ce.Message),
					NoteConflictType.ReadError,
					true
					);
				// If my copy cannot be split, theirs replaces it whole; the note is placed at
				// verse 1:0 of the book.
				mergeData.Mine.Text = mergeData.Theirs.Text;
				return;
			}

			List<Chapter> theirChapters;
			try
			{
				theirChapters = SplitIntoChapters(scrText, bookNum, mergeData.Theirs.Text);
			}
			catch (ChapterizationException ce)
			{
				RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " 1:0",
					string.Format("Error reading {0}'s copy of book. Kept {1}'s version: {2}",
					mergeData.TheirName, mergeData.MyName,
					ce.Message),
					NoteConflictType.ReadError,
					true
					);
				// If their copy cannot be split, Mine.Text is left as is, so my version is kept.
				return;
			}

			List<Chapter> parentChapters = new List<Chapter>();
			if (mergeData.Parent != null)
			{
				try
				{
					parentChapters = SplitIntoChapters(scrText, bookNum, mergeData.Parent.Text);
				}
				catch (ChapterizationException)
				{
					// It's ok the parent is missing or unreadable, we'll treat it as empty
				}
			}

			// Chapters are matched by number; a chapter found on only one side is resolved through
			// MergeChapter, which returns the side that has it.
			var mergedChapters = MergeUtils.MergeLists
				(mineChapters, theirChapters, parentChapters,
					ch => ch.Number,
					(mine, theirs, parent) => MergeChapter(mergeData, mine, theirs, parent),
					null, true, MergeUtils.MergeOrderRules.OldThenNew, null, false);

			mergeData.Mine.Text = string.Join("", mergedChapters.Select(ch => ch.Text));
			mergeData.Mine.Text = UsfmToken.NormalizeUsfm(scrText, bookNum, mergeData.Mine.Text);

			// For USFM 2 projects the joined text is converted back after normalisation, so it
			// must follow NormalizeUsfm.
			if (scrText.Settings.UsfmVersion == ProjectSettings.Usfm.Version2)
			{
				mergeData.Mine.Text = UsfmToken.ConvertToParatext7Format(scrText, bookNum, mergeData.Mine.Text);
			}
		}

		private Chapter MergeChapter(IProjectFileMergeData mergeData, Chapter mine, Chapter theirs, Chapter parent)
		{
			// A chapter missing on one side takes the other side unchanged, with no conflict note.
			if (mine == null)
				return theirs;
			if (theirs == null)
				return mine;
			int bookNum = mergeData.Mine.BookNum;
			ScrText scrText = mergeData.Mine.ScrText;
			List<VerseUsfm> parentVerses = new List<VerseUsfm>();
			List<int> parentTocIndices = null;
			if (parent != null)
			{
				parentVerses.AddRange(GetVerseUsfmWithIntroSegments(scrText, bookNum, parent.Text, null));
				// The parent's toc block positions are worked out before tokenising mine and
				// theirs, so intro segments on both sides split at the same points.
				parentTocIndices = GetTocTokenIndices(scrText, bookNum, parentVerses).ToList();
			}

			List<VerseUsfm> mineVerses = GetVerseUsfmWithIntroSegments(scrText, bookNum, mine.Text, parentTocIndices);
			List<VerseUsfm> theirVerses = GetVerseUsfmWithIntroSegments(scrText, bookNum, theirs.Text, parentTocIndices);

			// A chapter with any unparseable verse number is not merged verse by verse; the other
			// person's copy is kept whole.
			var minevrefs = mineVerses.Where(vu => !SIL.Scripture.VerseRef.IsVerseParseable(vu.VerseRef.Verse));
			if (minevrefs.Any())
			{
				RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
					string.Format("Invalid verses in {1}'s copy of chapter {0}. Kept {2}'s version of chapter.",
					mine.Number, mergeData.MyName,
					mergeData.TheirName),
					NoteConflictType.InvalidVerses,
					true
					);
				return theirs;
			}

			var theirvrefs = theirVerses.Where(vu => !SIL.Scripture.VerseRef.IsVerseParseable(vu.VerseRef.Verse));
			if (theirvrefs.Any())
			{
				RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
					string.Format("Invalid verses in {1}'s copy of chapter {0}. Kept {2}'s version of chapter.",
					mine.Number, mergeData.TheirName,
					mergeData.MyName),
					NoteConflictType.InvalidVerses,
					true
					);

				return mine;
			}

			// Runs after the bridging checks and before merging, so repeated verse numbers become
			// distinct keys such as 19, 19#2, 19#3.
			MakeVersesUnique(mineVerses);
			MakeVersesUnique(theirVerses);
			MakeVersesUnique(parentVerses);

			// The verses are merged with MergeUtils.MergeLists() with the order rule set to 'NewThenOld'.
			// This merge rule always accepts a difference (insert or delete) from the
			// newer list, regardless of whether the parent also has that difference.
			// In this diff, newer == mine.
			System.Linq.ILookup<VerseUsfm, VerseUsfm> parentIndex = parentVerses.ToLookup(vu => vu);
			// A verse counts as a change only if it is not in the parent and its USFM is longer
			// than its verse number plus 4 characters, so near-empty verses such as "\v 5 " are
			// not counted. For verse "12" that means more than 6 characters.
			int myChangeCount = mineVerses.Count(vu =>
				!parentIndex.Contains(vu) && vu.Usfm.Length > vu.VerseRef.Verse.Length + 4);
			int theirChangeCount = theirVerses.Count(vu =>
				!parentIndex.Contains(vu) && vu.Usfm.Length > vu.VerseRef.Verse.Length + 4);
			// On a tie mine is preferred.
			bool keepMine = myChangeCount >= theirChangeCount;

			// A chapter is kept whole only when one side changed bridging from the parent and the
			// two sides also disagree on bridging with each other.
			if (ChangedVerseBridging(parentVerses, mineVerses) || ChangedVerseBridging(parentVerses, theirVerses))
			{
				if (ChangedVerseBridging(mineVerses, theirVerses))
				{
					if (keepMine)
					{
						RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
							string.Format("Verse bridging changes in chapter {0} prevent merging. Kept {1}'s version of chapter.",
							mine.Number, mergeData.MyName),
							NoteConflictType.VerseBridgeDifferences,
							true
							);
						return mine;
					}
					else
					{
						RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
							string.Format("Verse bridging changes in chapter {0} prevent merging. Kept {1}'s version of chapter.",
							mine.Number, mergeData.TheirName),
							NoteConflictType.VerseBridgeDifferences,
							true
							);
						return theirs;
					}
				}
			}

			try
			{
				// Verses are matched by reference; MergeVerse settles verses present on both
				// sides, with keepMine deciding which text wins.
				List<VerseUsfm> mergedVerses = MergeUtils.MergeLists(mineVerses, theirVerses, parentVerses,
					vu => vu.VerseRef,
					(_mine, _theirs, _parent) => MergeVerse(mergeData, _mine, _theirs, _parent,
						keepMine),
					null, true, MergeUtils.MergeOrderRules.NewThenOld, null, false);
				string usfm = UsfmToken.NormalizeUsfm(scrText, bookNum, string.Join("", mergedVerses.Select(vu => vu.Usfm)));
				return new Chapter(mine.Number, usfm);
			}
			catch (MergeDuplicateKeyException e)
			{
				// Different numbers of verses, both of which occur after an element of the parent
				if (mineVerses.Contains(e.Item1 as VerseUsfm))
				{
					// The side whose verse raised the duplicate loses, and the other side's
					// chapter is kept whole.
					RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
						string.Format("Duplicate verse {0} in {1}'s copy of chapter. Kept {2}'s version of chapter.",
						(e.Item1 as VerseUsfm).VerseRef, mergeData.MyName,
						mergeData.TheirName),
						NoteConflictType.DuplicateVerses,
						true
						);
					return theirs;
				}
				else
				{
					RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
						string.Format("Duplicate verse {0} in {1}'s copy of chapter. Kept {2}'s version of chapter.",
						(e.Item1 as VerseUsfm).VerseRef, mergeData.TheirName,
						mergeData.MyName),
						NoteConflictType.DuplicateVerses,
						true
						);
					return mine;
				}
			}
			catch (MergeOrderConflictException)
			{
				// With no clear verse order, the side with more changed verses wins the whole
				// chapter.
				if (keepMine)
				{
					RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
						string.Format("Ambiguous verse order in {1}'s copy of chapter {0}. Kept {2}'s version of chapter.",
						mine.Number, mergeData.TheirName,
						mergeData.MyName),
						NoteConflictType.VerseOrderError,
						true
						);
					return mine;
				}
				else
				{
					RecordConflict(mergeData, Canon.BookNumberToId(bookNum) + " " + mine.Number + ":0",
						string.Format("Ambiguous verse order in {1}'s copy of chapter {0}. Kept {2}'s version of chapter.",
						mine.Number, mergeData.MyName,
						mergeData.TheirName),
						NoteConflictType.VerseOrderError,
						true
						);
					return theirs;
				}
			}
		}

		/// <summary>
		/// Given a chapter of USFM, tokenizes and parses the USFM, and converts it into a list of
		/// VerseUsfm objects.This list of VerseUsfms contains zero or more intro verses
		/// (represented by VerseUsfm objects having verse num 0), followed by zero or more
		/// objects, strong numbers, etc., followed by one or more normal verses (identified by
		/// verse num 1) and possibly a final conclusion "verse" at the end with a large
		/// isolated verse number (which gets verse num 999).
		/// </summary>
		/// <param name="scrText">scrText containing the scripture text</param>
		/// <param name="bookNum">book number being read</param>
		/// <param name="usfm">usfm being read</param>
		/// <param name="parentTocIndices">Optional. List of indices of \toc1-3
		/// tokens in the parent. Used when dealing with books where
		/// intro sections change introduction sections, for proper comparison/diffing purposes</param>
		/// <returns></returns>
		private List<VerseUsfm> GetVerseUsfmWithIntroSegments(ScrText scrText, int bookNum, string usfm, List<int> parentTocIndices)
		{
			// To handle NULL's and empty string version consistently.
			if (string.IsNullOrEmpty(usfm))
				return new List<VerseUsfm>();

			ScrParser scrParser = scrText.Parser;
			VerseRef currentVerseRef = new VerseRef(bookNum, 1, 0, scrText.Settings.Versification);
			usfm = UsfmToken.NormalizeUsfm(scrText, bookNum, usfm);
			List<UsfmToken> allTokens = UsfmToken.Tokenize(scrText, bookNum, usfm);
			VerseTokens verseTokens = scrParser.GetVerseTokens(allTokens, currentVerseRef, true);
			var verseUsfmList = new List<VerseUsfm>();

			if (verseTokens != null)
			{
				List<UsfmToken> tokens = verseTokens.Tokens;

				// When this copy has its own toc markers, the parent's toc positions are ignored.
				if (tokens.Exists(IsTocMarker))
					parentTocIndices = null;

				List<UsfmToken> introTokens = new List<UsfmToken>();
				int introTokenCount = 0;
				bool processingTocBlock = false;

				for (int i = 0; i < tokens.Count; i++)
				{
					if (IsStartOfTocBlock(tokens[i], i, processingTocBlock, parentTocIndices))
					{
						// Tokens gathered so far are flushed before a toc block starts, so each
						// toc block becomes its own segment.
						AddIntroTokens(scrParser, bookNum, verseUsfmList, introTokens, ref introTokenCount);
						if (IsTocMarker(tokens[i]))
						{
							processingTocBlock = true;
						}
						else
						{
							// A parent toc position with no toc marker here adds an empty intro
							// verse, so the segments still line up with the parent.
							verseUsfmList.Add(new VerseUsfm(currentVerseRef.Clone(), ""));
						}
					}
					else if (!IsTocMarker(tokens[i]) && tokens[i].Marker != null && processingTocBlock)
					{
						AddIntroTokens(scrParser, bookNum, verseUsfmList, introTokens, ref introTokenCount);
						processingTocBlock = false;
					}

					introTokens.Add(tokens[i]);
				}

				AddIntroTokens(scrParser, bookNum, verseUsfmList, introTokens, ref introTokenCount);

				// Remove the introduction tokens, and think about the biblical tokens
				allTokens.RemoveRange(0, introTokenCount);
			}

			// This chapter (now) only has USFM for the Bible (no intro sections)
			// so everything gets processed
			var vus = scrParser.VerseUsfm(allTokens, bookNum, false);
			verseUsfmList.AddRange(vus);

			return verseUsfmList;
		}

		/// <summary>
		/// Uses the current token plus the index of that token to determine whether the current token should start a
		/// toc block
		/// </summary>
		private bool IsStartOfTocBlock(UsfmToken token, int index, bool processingTocMarker, List<int> parentTocIndices)
		{
			// && binds before ||: a toc marker starts a block only outside a block already being
			// read, while a parent index starts one regardless.
			return IsTocMarker(token) && !processingTocMarker || (parentTocIndices != null && parentTocIndices.Contains(index));
		}

		private bool IsTocMarker(UsfmToken token)
		{
			return token.Marker == "toc1" || token.Marker == "toc2" || token.Marker == "toc3";
		}

		/// <summary>
		/// From parent VerseUsfm objects of a chapter, tokenizes based on 0-verses and gets the
		/// token indices of the start of each toc block. Processes in a fashion where it can
		/// accommodate for multiple toc blocks in one 0-verse, which should never happen, but
		/// maintains robustness.
		/// </summary>
		private IEnumerable<int> GetTocTokenIndices(ScrText scrText, int bookNum, List<VerseUsfm> parentVerses)
		{
			int tokenIndexOffset = 0;
			int tocMarkersProcessed = 0;

			foreach (VerseUsfm verseUsfm in parentVerses)
			{
				if (verseUsfm.VerseRef.VerseNum != 0)
					break;

				List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, bookNum, verseUsfm.Usfm);
				bool processingTocBlock = false;

				for (int i = 0; i < tokens.Count; i++)
				{
					if (IsStartOfTocBlock(tokens[i], i, processingTocBlock, null))
					{
						processingTocBlock = true;

						// We need to account for the fact that we might have multiple
						// copies of this token.
						yield return tokenIndexOffset + i - tocMarkersProcessed;
					}
					else if (!IsTocMarker(tokens[i]) && tokens[i].Marker != null && processingTocBlock)
					{
						processingTocBlock = false;
					}

					if (processingTocBlock)
						tocMarkersProcessed++;
				}

				// Indices run on across all intro verses, as if their tokens were one list.
				tokenIndexOffset += tokens.Count;
			}
		}

		private void AddIntroTokens(ScrParser scrParser, int bookNum, List<VerseUsfm> verseUsfmList, List<UsfmToken> introTokens, ref int introTokenCount)
		{
			if (introTokens.Count > 0)
				verseUsfmList.AddRange(scrParser.VerseUsfm(introTokens, bookNum, false));

			// Every flushed token is counted, even when nothing was added, so the later
			// RemoveRange removes exactly these tokens.
			introTokenCount += introTokens.Count;
			introTokens.Clear();
		}

		/// <summary>
		/// Returns true if a verse number present in both lists ends a verse bridge at a different verse.
		/// </summary>
		private static bool ChangedVerseBridging(List<VerseUsfm> list1, List<VerseUsfm> list2)
		{
			int a = 0;
			int b = 0;

			while (a < list1.Count && b < list2.Count)
			{
				// Both lists are walked in verse-number order; bridging has changed only if a
				// verse that starts an entry on both sides ends at a different verse, e.g. "3-4"
				// against "3-5".
				if (list1[a].VerseRef.VerseNum == list2[b].VerseRef.VerseNum)
				{
					VerseRef v1 = list1[a].VerseRef.AllVerses(true).Last();
					VerseRef v2 = list2[b].VerseRef.AllVerses(true).Last();
					if (v1.VerseNum == v2.VerseNum)
					{
						a++;
						b++;
					}
					else
					{
						return true;
					}
				}
				else if (list1[a].VerseRef.VerseNum < list2[b].VerseRef.VerseNum)
				{
					a++;
				}
				else
				{
					b++;
				}
			}

			return false;
		}

		/// <summary>
		/// Will modify verseUsfm. Makes all the verseRefs unique and consecutive.
		/// </summary>
		static void MakeVersesUnique(List<VerseUsfm> verses)
		{
			// Key is verse number, we'll keep track of how many times it occurs in this list
			Dictionary<string, int> dupCount = new Dictionary<string, int>();

			foreach (VerseUsfm vu in verses)
			{
				int count;
				string verse = vu.VerseRef.Verse;
				if (!dupCount.TryGetValue(verse, out count))
					count = 0;
				count++;

				// Set number to 19#2, 19#3, etc. if there are duplicate verse numbers
				if (count > 1)
				{
					// The first occurrence keeps its number; later ones get a suffix such as
					// "19#2", which UnMakeUnique removes again before the reference is written to
					// a note.
					vu.VerseRef = VerseRefX.UpdateVerse(vu.VerseRef, verse + "#" + count);
				}
				dupCount[verse] = count;
			}
		}

		private void UnMakeUnique(ref VerseRef vref)
		{
			if (vref.Verse.Contains("#"))
			{
				vref.Verse = vref.Verse.Substring(0, vref.Verse.IndexOf('#'));
			}
		}

		/// <summary>
		/// Merges two verses, one from mine and one from theirs.
		/// If they have conflicting usfm, the conflict will be recorded, and the preferred side will win.
		/// </summary>
		VerseUsfm MergeVerse(IProjectFileMergeData mergeData, VerseUsfm mine, VerseUsfm theirs, VerseUsfm parent, bool mineWin)
		{
			if (mine == null)
				return theirs;

			if (theirs == null)
				return mine;

			// Identical text is not a conflict, even when it differs from the parent.
			if (mine.Usfm == theirs.Usfm)
				return mine;

			// When my copy still equals the parent, only the other side changed this verse.
			if (parent != null && mine.Usfm == parent.Usfm)
				return theirs;

			// Generate xml for the conflict note
			string thisName = mineWin ? mergeData.MyName : mergeData.TheirName;
			string otherName = mineWin ? mergeData.TheirName : mergeData.MyName;

			XmlDocument doc = new XmlDocument();
			using (XmlWriter xw = doc.CreateNavigator().AppendChild())
			{
				xw.WriteStartElement("Contents");
				if (thisName != otherName)
					xw.WriteString("Two different people made conflicting changes in this verse.");
				else
					xw.WriteString(thisName + " edited this verse on two different machines.");

				// The diff in the note shows the parent against the losing side, so a team member
				// can see the change that was not kept.
				DiffToken.AppendDiffXml(xw, mergeData.Mine.ScrText, mergeData.Mine.BookNum, parent != null ? parent.Usfm : "", mineWin ? theirs.Usfm : mine.Usfm);
				xw.WriteEndElement();
			}

			// The "#n" suffix is removed so the note points at a real verse reference.
			UnMakeUnique(ref mine.VerseRef);
			RecordConflict(mergeData, mine.VerseRef.Text, doc, NoteConflictType.VerseTextConflict, parent, mineWin ? mine : theirs, false);

			if (!mineWin)
				return theirs;
			else
				return mine;
		}

		private void RecordConflict(IProjectFileMergeData mergeData, string verseRef, string msg, PtxUtils.Enum<NoteConflictType> conflictType, bool otherProblem)
		{
			XmlDocument doc = new XmlDocument();
			using (XmlWriter xw = doc.CreateNavigator().AppendChild())
			{
				xw.WriteStartElement("Contents");
				xw.WriteString(msg);
				xw.WriteEndElement();
			}

			RecordConflict(mergeData, verseRef, doc, conflictType, null, null, otherProblem);
		}

		private void RecordConflict(IProjectFileMergeData mergeData, string verseRef, XmlDocument doc, PtxUtils.Enum<NoteConflictType> conflictType, VerseUsfm parent, VerseUsfm winner, bool otherProblem)
		{
			Comment note = new Comment(userForConflictNotes);
			note.VerseRefStr = verseRef;
			note.Status = NoteStatus.Todo;
			note.Type = NoteType.Conflict;
			note.ConflictType = conflictType;
			note.Contents = doc.DocumentElement;

			if (winner != null)
			{
				note.Verse = winner.Usfm;
				if (parent != null)
				{
					note.AcceptedChangeXmlStr = DiffToken.GetDiffString(mergeData.Mine.ScrText, mergeData.Mine.BookNum, parent.Usfm, winner.Usfm);
				}
			}

			if (commentManager == null)
			{
				// The comment manager is loaded only when the first conflict is recorded, and
				// Merge saves it.
				commentManager = CommentManager.Get(mergeData.Mine.ScrText);
				commentManager.Load();
			}
			commentManager.AddComment(note);

			// There is at most one merge message per project; each recorded conflict adds one to
			// its count.
			BookFileMergeMessage bfmm = mergeData.MergeMessages
				.OfType<BookFileMergeMessage>()
				.FirstOrDefault(m => m.ScrTextName == mergeData.Mine.ScrText.Name);
			if (bfmm == null)
			{
				bfmm = new BookFileMergeMessage { ScrTextName = mergeData.Mine.ScrText.Name, TheirName = mergeData.TheirName };
				mergeData.MergeMessages.Add(bfmm);
			}
			bfmm.ConflictCount++;
			if (otherProblem)
			{
				bfmm.OtherProblems = true;
			}
		}

		private static List<Chapter> SplitIntoChapters(ScrText scrText, int bookNum, string text)
		{
			return ScrText.SplitIntoChapters(scrText.Name, bookNum, text)
				.Select((txt, i) => new Chapter(i + 1, txt)).ToList();
		}

		private sealed class Chapter
		{
			public readonly int Number;
			public readonly string Text;

			public Chapter(int number, string text)
			{
				Number = number;
				Text = text;
			}

			public override bool Equals(object obj)
			{
				var other = obj as Chapter;
				return other != null && other.Text == Text && other.Number == Number;
			}

			public override int GetHashCode()
			{
				// Hashes the text only, so chapters that are equal also have the same hash.
				return Text.GetHashCode();
			}
		} // end class chapter

	}
}
