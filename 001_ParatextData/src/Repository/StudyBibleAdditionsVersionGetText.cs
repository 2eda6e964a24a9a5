using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Paratext.Data.StudyBible;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Repository
{
	internal class StudyBibleAdditionsVersionGetText : IGetText
	{
		private readonly VersionedText versionedText;
		private readonly string rev;

		public StudyBibleAdditionsVersionGetText(VersionedText versionedText, string rev)
		{
			this.versionedText = versionedText;
			this.rev = rev;
		}

		/// <summary>
		/// Returns the text of a single chapter or list of verses
		/// </summary>
		/// <param name="vref">Verse reference</param>
		/// <param name="singleChapter">forces returned text to exclude all but a single chapter</param>
		/// <param name="doMapIn">Map text from local to standard (mostly for internal use)</param>
		/// <returns>Text of a whole chapter or a string of otherwise-specified verses</returns>
		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			ScrText baseScrText = versionedText.ScrText.Settings.TranslationInfo.BaseScrText;
			ScrText local = versionedText.ScrText;
			bool bookIsLocal = local.Settings.LocalBooksPresentSet.IsSelected(vref.BookNum);

			try
			{
				// if the book is local, then we really want to read everything out of this text
				if(bookIsLocal)
				{
					// Throws when the revision is not checked out, rather than reading current
					// text as if it were historical.
					VersionedText version = versionedText.GetVersion(this.rev, throwIfRevNotCheckedOut: true);

					return version.GetText(vref, singleChapter, doMapIn);
				}

				StudyBibleAdditions additions = StudyBibleAdditionsFileCache.GetAdditions(this.versionedText, this.rev, vref.BookNum);

				UsfmModifier usfmModifier = new UsfmModifier(local, additions.UsfmModifyList)
				{
					ApplyDisconnectedItems = false,
					AddUsfm = true,
					AddSidebar = true,
					AddParagraph = true,
					HideParagraph = true,
					ReplaceParagraph = true
				};
				// Marking each failed modification as handled keeps applying the remaining
				// additions instead of aborting the whole text.
				usfmModifier.Failure += (UsfmModify modify, VerseTokens verseTokens, string errorString, ref bool handled, ref bool success) => { handled = true; };

				string usfm = local.GetText(vref, singleChapter, doMapIn);

				return usfmModifier.Apply(usfm, vref.BookNum, singleChapter);
			}
			catch(HgFileNotFoundException)
			{
				// The revision's files are absent, so the base translation's current text is
				// returned instead.
				return baseScrText.GetText(vref, singleChapter, doMapIn);
			}
		}

		/// <summary>
		/// Historical text never changes, so subscriptions are ignored and no event is ever raised.
		/// </summary>
		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add
			{
			}

			remove
			{
			}
		}

		/// <summary>
		/// Gets Study Bible Additions from the dictionary.
		/// If they can't be found in the dictionary, then attempt to read them from the repository
		/// </summary>
		private static StudyBibleAdditions GetStudyBibleAdditionsInRev(Dictionary<int, StudyBibleAdditions> dictionary, string repository, string rev, int bookNum)
		{
			// Key -1 holds additions read from the single whole-project file, which then serves
			// every book, so it is checked before the per-book entry.
			if(dictionary.TryGetValue(-1, out StudyBibleAdditions additions) || dictionary.TryGetValue(bookNum, out additions))
				return additions;

			bool fileIsWholeProject = false;
			string xml;

			using(new EnableHgPipeMode())
			{
				// First try per book file
				try
				{
					xml = Hg.Default.GetTextFileRevision(repository, rev, StudyBibleOperations.GetFilePath(bookNum));
				}
				catch (HgFileNotFoundException)
				{
					// No per-book file exists at this revision, so fall back to the single file
					// covering all books; a missing file here propagates to the caller.
					fileIsWholeProject = true;
					xml = Hg.Default.GetTextFileRevision(repository, rev, "StudyBibleAdditions.xml");
				}
			}

			using(MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
			{
				additions = Memento.Deserialize<StudyBibleAdditions>(stream);
			}

			// Cache whole-project additions under -1 so later lookups for any book reuse them
			// without another repository read.
			dictionary[fileIsWholeProject ? -1 : bookNum] = additions;
			return additions;
		}
	}
}
