using System;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Groups the additions that sit side by side at one verse position. The array passed in is
	/// stored as is and handed out by AdditionIds, so changes made by any holder of it show up in
	/// every other holder.
	/// </summary>
	public class AdjacentAdditions
	{
		private VerseRef verseRef;
		private int startPos;
		private Guid[] additionIds;

		internal AdjacentAdditions(VerseRef verseRef, int startPos, Guid[] additionIds)
		{
			this.verseRef = verseRef;
			this.startPos = startPos;
			this.additionIds = additionIds;
		}

		public VerseRef VerseRef
		{
			get { return verseRef; }
		}

		public int StartPosition
		{
			get { return startPos; }
		}

		public Guid[] AdditionIds
		{
			get { return additionIds; }
		}
	}

	public class StudyBibleScriptureSelection : ScriptureSelection
	{
		/// <summary>
		/// Defaults to atStart for fresh lookups.
		/// </summary>
		public StudyBibleScriptureSelection()
		{
			// Only this constructor sets AtStart; without it the parameterless path would leave it
			// false and look up additions that merely contain the verse.
			AtStart = true;
		}

		/// <summary>
		/// Create a new instance of the StudyBibleScriptureSelection class.
		/// </summary>
		/// <param name="verseRef">The verse ref for the passage that is selected</param>
		/// <param name="guid">The guid for the article.</param>
		/// <param name="atStart">If true the user intended to look-up a study bible additions that begins at the reference.
		/// If  false the user intended to look-up a study bible additions that this verse occurs in the body of.</param>
		public StudyBibleScriptureSelection(VerseRef verseRef, Guid guid, bool atStart = true)
			: base(verseRef)
		{
			// Guid is not checked, so Guid.Empty is kept as given.
			Guid = guid;
			AtStart = atStart;
		}

		/// <summary>
		/// User's requested Guid for the study bible additions
		/// </summary>
		public Guid Guid { get; set; }

		/// <summary>
		/// If true the user intended to look-up a study bible additions that begins at the reference. If false the user intended to look-up
		/// a study bible additions that this verse occurs in the body of.
		/// </summary>
		public bool AtStart { get; set; }
	}
}
