using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using System.IO;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectSettingsAccess;
using SIL.Scripture;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// Returns text of a specific revision from the repository.
	/// </summary>
	[PublicAPI]
	internal class VersionGetText : IGetText
	{
		readonly VersionedText versionedText;
		private readonly string rev;
		private readonly bool useOptimizedMethod;

		// Cache the last book we accessed
		private string bookUsfm;
		private List<string> chapters;
		private int loadedBookNum;
		private bool loadedBookDoMapIn;

		public VersionGetText(VersionedText versionedText, string rev)
		{
			this.versionedText = versionedText;
			this.rev = rev;
			// Avoid converting file bytes into a string and back if it's our normal UTF-8 encoding.
			useOptimizedMethod = versionedText.ScrText.Settings.Encoder == ProjectSettings.Encode.UTF8
				&& versionedText.ScrText.MapIn == null;

		}

		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			// The cache is keyed on both book and doMapIn, so asking for the same book with a
			// different doMapIn reloads it rather than returning text converted the other way.
			if (vref.BookNum != loadedBookNum || loadedBookDoMapIn != doMapIn)
			{
				loadedBookNum = vref.BookNum;
				loadedBookDoMapIn = doMapIn;
				// Cleared before loading so a chapter split of the previous book is never served
				// for the new one.
				chapters = null;
				try
				{
					bookUsfm = useOptimizedMethod
						   ? GetBookUsfmOptimized(vref.BookNum)
						   : GetBookUsfmRobust(vref.BookNum, doMapIn);
					bookUsfm = versionedText.ScrText.FixNBSP(bookUsfm);
				}
				catch (HgFileNotFoundException)
				{
					// A book absent at this revision reads as empty text, so both whole-book and
					// chapter requests return "".
					bookUsfm = "";
				}
		        catch (HgUnknownRevisionException rue)
		        {
		            throw rue;
		        }
			}

			if (singleChapter)
			{
				try
				{
					if (chapters == null)
					{
						// Split lazily and only once per loaded book; later single-chapter calls
						// reuse the list.
						chapters = ScrText.SplitIntoChapters(versionedText.ScrText.Name, vref.BookNum, bookUsfm);
					}
				}
				catch (ChapterizationException)
				{
					// Unsplittable text is treated as having no chapters, so every chapter request
					// returns "".
					chapters = new List<string>();
				}
				// Chapter numbers are 1-based: item n of the split is chapter n (item 0, the heading,
				// goes with chapter 1), and chapter 0 or past the end yields "".
				if (vref.ChapterNum > 0 && vref.ChapterNum < chapters.Count)
				{
					return versionedText.ScrText.ProcessBookOrChapterText(bookUsfm, chapters, true, vref.ChapterNum);
				}
				else
				{
					return "";
				}
			}
			else
			{
				return bookUsfm;
			}
		}

		/// <summary>
		/// Get book text for a specific revision. This use mercurial manifests directly to acces the file version
		/// associated with this revision.
		/// This function assumes UTF-8 encoding and does not perform MapIn. Use for histories.
		/// </summary>
		private string GetBookUsfmOptimized(int bookNum)
		{
			// The second argument is passed as false to get the name the project settings expect;
			// if that name is not in the repository, a case-insensitive match on the base name is
			// tried instead.
			var fileName = versionedText.ScrText.Settings.BookFileName(bookNum, false);
			try
			{
				return Hg.Default.GetTextFileRevision(versionedText.Repository, rev, fileName);
			}
			catch (HgFileNotFoundException)
			{
				// The ScrText thinks the files outght to have a different name.
				string fileNameInRepos = FindCorrectFileInRepository(fileName);
				if (fileNameInRepos is null)
					return "";
				return Hg.Default.GetTextFileRevision(versionedText.Repository, rev, fileNameInRepos);
			}
		}

		/// <summary>
		/// This code is more robust in the general case where we need MapIn, or where we don't know the encoding of the
		/// data (i.e. comparing towards original versions of older projects) It will therefore (perhaps unnecessarily)
		/// convert the file into a string and back again.
		/// </summary>
		private string GetBookUsfmRobust(int bookNum, bool doMapIn)
		{
			var fileName = versionedText.ScrText.Settings.BookFileName(bookNum, false);
			byte[] usfmBin;
			try
			{
				usfmBin = Hg.Default.GetFileRevision(versionedText.Repository, rev, fileName);
			}
			catch (HgFileNotFoundException)
			{
				// The ScrText thinks the files outght to have a different name.
				string fileNameInRepos = FindCorrectFileInRepository(fileName);
				if (fileNameInRepos is null)
					return "";
				usfmBin = Hg.Default.GetFileRevision(versionedText.Repository, rev, fileNameInRepos);
			}

			// MapIn runs on the raw bytes before decoding, so it must come before Encoder.Convert.
			if (doMapIn && versionedText.ScrText.MapIn != null)
				usfmBin = versionedText.ScrText.MapIn.Run(usfmBin);

			return versionedText.ScrText.Settings.Encoder.Convert(usfmBin);
		}

		private string FindCorrectFileInRepository(string fileName)
		{
			// Only the name without extension is compared, ignoring case, so "41MATabc.SFM"
			// matches "41matabc.sfm"; the first such file listed wins.
			fileName = Path.GetFileNameWithoutExtension(fileName);
			return Hg.Default.GetFilesAvailableAtRevision(versionedText.Repository, rev)
				.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(fileName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// This text is a fixed revision and never changes, so handlers are discarded.
		/// </summary>
		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add { }
			remove { }
		}
	}
}
