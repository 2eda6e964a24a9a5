using PtxUtils;

namespace Paratext.Data.ProjectComments
{
	/// <summary>Enum defining the kinds of note conflicts</summary>
	public sealed class NoteConflictType : EnumType
	{
		/// <summary>Conflict that occurs in a (USFM based) verse</summary>
		public static readonly Enum<NoteConflictType> VerseTextConflict;
		/// <summary>Set when there are invalid verses - including empty verses when the
		/// current settings say they can't occur.</summary>
		public static readonly Enum<NoteConflictType> InvalidVerses;
		/// <summary>Set when Paratext can show the note by adding a new verse to the
		/// selection. Possible only for single-match conflicts.</summary>
		public static readonly Enum<NoteConflictType> VerseBridgeDifferences;
		/// <summary>Duplicate versifications such as SAM 16:12 and SAM 18:2 appearing in different
		/// versions at the same basic place.</summary>
		public static readonly Enum<NoteConflictType> DuplicateVerses;
		/// <summary>
		/// Error attempting to read the verse for which the note was created.  Usually this happens
		/// if the project is combined and the book is not there (really an invalid verses problem
		/// but too rare to optimize for).
		/// </summary>
		public static readonly Enum<NoteConflictType> ReadError;
		/// <summary>Set when the verse order is different between the note's version and the
		/// current version.</summary>
		public static readonly Enum<NoteConflictType> VerseOrderError;
		/// <summary>Conflict resulting from a change to the main or backing project that requires
		/// changing the translation of an SBA project</summary>
		/// <remarks>The following three are only created directly from within this assembly, not by
		/// generic use of NoteConflictType.Set.</remarks>
		public static readonly Enum<NoteConflictType> StudyBibleChangeConflict;
		/// <summary>Conflict in an SBA project with a verse where two edits have changed the verse
		/// both close to the same context (e.g. two deletes)</summary>
		public static readonly Enum<NoteConflictType> StudyBibleOverlappingChanges;
		/// <summary>Conflict in an SBA project with a verse where a change to the main or backing
		/// verse text has deleted the context in the SBA that the note was attached to.</summary>
		public static readonly Enum<NoteConflictType> StudyBibleChangeDeleteConflict;
		/// <summary>There is no conflict, which means the resulting comment thread should be deleted</summary>
		public static readonly Enum<NoteConflictType> None;

		static NoteConflictType()
		{
			VerseTextConflict = new Enum<NoteConflictType>("verseText");
			InvalidVerses = new Enum<NoteConflictType>("invalidVerses");
			VerseBridgeDifferences = new Enum<NoteConflictType>("verseBridge");
			DuplicateVerses = new Enum<NoteConflictType>("duplicateVerses");
			ReadError = new Enum<NoteConflictType>("readError");
			VerseOrderError = new Enum<NoteConflictType>("verseOrder");
			StudyBibleChangeConflict = new Enum<NoteConflictType>("studyBibleChangeConflict");
			StudyBibleOverlappingChanges = new Enum<NoteConflictType>("studyBibleOverlappingChanges");
			StudyBibleChangeDeleteConflict = new Enum<NoteConflictType>("studyBibleChangeDeleteConflict");
			// None has a null value and means no conflict remains, so the thread should be
			// deleted.
			None = new Enum<NoteConflictType>(null);
			// Values not in this list read as unknownConflictType.
			Enum<NoteConflictType>.SetDefault("unknownConflictType");
		}

		private NoteConflictType() {}
	}
}
