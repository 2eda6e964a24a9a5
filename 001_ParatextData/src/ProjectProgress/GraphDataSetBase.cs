using SIL.Scripture;
using SIL.WritingSystems;

using Paratext.Data.Checking;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Repository;
using Paratext.Data.Terms;
using Paratext.Data.Users;

using PtxUtils;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Base class for graph data sets
	/// </summary>
	public abstract class GraphDataSetBase
	{
		/// <summary>
		/// Reference to progress info
		/// </summary>
		protected readonly ReadOnlyProjectProgressInfo progress;

		/// <summary>Versification cached locally to speed up code below.</summary>
		protected readonly ScrVers versification;

		/// <summary>
		/// Constructor
		/// </summary>
		protected GraphDataSetBase(ReadOnlyProjectProgressInfo progress)
		{
			this.progress = progress;
			versification = progress.ScrText.Settings.Versification;
		}

		/// <summary>
		/// Returns the estimated amount of effort required to complete
		/// the given task over all verses in
		/// the given book (according to the versification
		/// configured in the ScrText argument to the constructor).
		/// If <c>chapterNum</c> is given, considers verses for only that chapter.
		/// </summary>
		/// <remarks>
		/// When possible, each chapter is counted as a single
		/// effort unit--that is, differences in numbers of verses per chapter
		/// are ignored when calculating total effort required--because this is
		/// how the estimate effort is specified in the project settings;
		/// the estimated effort is specified as a <b>chapter</b> it takes to
		/// do a given task, not as a verse.
		/// </remarks>
		protected float GetEffortRequiredForTask(Task task, int bookNum, int chapterNum = 0)
		{
			int verseCount = 0;

			if (chapterNum != 0)
				verseCount += versification.GetLastVerse(bookNum, chapterNum);
			else
			{
				// Counts chapters up to the last one any user may edit, not the versification's
				// last chapter.
				int lastChapterNum = progress.ScrText.GetLastChapterEditableByAnyUser(bookNum);
				for (int chpNum = 1; chpNum <= lastChapterNum; chpNum++)
					verseCount += versification.GetLastVerse(bookNum, chpNum);
			}

			// Example: 50 verses at 25 verses per day gives 2.0. A VPD of zero yields infinity
			// rather than an exception, since this is float division.
			return (float)verseCount / (float)GetVPDForTask(task, bookNum);
		}

		private int GetVPDForTask(Task task, int bookNum)
		{
			const int DefaultBookDifficulty = 2;
			// Books missing from the map get level 2; a stored value outside the known levels
			// throws below.
			BookDifficultyLevel bookLevel = (BookDifficultyLevel)
				(progress.BookDifficultyMap.ContainsKey(bookNum) ? (int)progress.BookDifficultyMap[bookNum] : DefaultBookDifficulty);
			switch (bookLevel)
			{
				case BookDifficultyLevel.Easiest:
					return task.EasiestBooksVPD;
				case BookDifficultyLevel.Easy:
					return task.EasyBooksVPD;
				case BookDifficultyLevel.Moderate:
					return task.ModerateBooksVPD;
				case BookDifficultyLevel.Difficult:
					return task.DifficultBooksVPD;
				default:
					throw new System.ComponentModel.InvalidEnumArgumentException("Unknown difficulty level: " + bookLevel);
			}
		}
	}
}
