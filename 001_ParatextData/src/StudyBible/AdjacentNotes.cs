using System;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Class containing the Ids of the notes in a range, which are in the same verse and adjacent at their end and start positions.
	/// </summary>
	public class AdjacentNotes
	{
		private VerseRef verseRef;
		/// <summary>
		/// Position within the verse where this run of adjacent notes begins; every Id in noteIds
		/// shares it.
		/// </summary>
		private int startPos;
		private Guid[] noteIds;

		/// <summary>
		/// Constructor using only necessary data.
		/// </summary>
		/// <param name="verseRef">Verse reference of these notes.</param>
		/// <param name="startPos">The start position of these notes.</param>
		/// <param name="noteIds">The Ids of these adjacent note.</param>
		internal AdjacentNotes(VerseRef verseRef, int startPos, Guid[] noteIds)
		{
			this.verseRef = verseRef;
			this.startPos = startPos;
			// The array is stored as passed, not copied, so changes by the caller show through
			// NoteIds.
			this.noteIds = noteIds;
		}

		/// <summary>
		/// Gets the verseRef property.
		/// </summary>
		/// <value>The verseRef.</value>
		public VerseRef VerseRef { get { return verseRef; } }

		/// <summary>
		/// Gets the start position of these notes.
		/// </summary>
		/// <value>The start position.</value>
		public int StartPosition { get { return startPos; } }

		/// <summary>
		/// Gets the note Ids.
		/// </summary>
		/// <value>The note Ids.</value>
		public Guid[] NoteIds { get { return noteIds; } }
	}
}
