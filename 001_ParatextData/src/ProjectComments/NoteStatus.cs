using PtxUtils;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// This defines the three main statuses a thread can have, from Paratext's point of view.
	/// If NoStatus is the default, it won't be written out.</summary>
	public sealed class NoteStatus : EnumType
	{
		/// <summary>The status is not set because the project type does not use it.</summary>
		public static readonly Enum<NoteStatus> Unspecified;
		/// <summary>The default status of all newly created notes.</summary>
		public static readonly Enum<NoteStatus> Todo;
		/// <summary>Status indicating that the work described in the note is completed.</summary>
		public static readonly Enum<NoteStatus> Done;
		/// <summary>Status indicating that the person who wrote the thread agrees the work is
		/// completed.</summary>
		public static readonly Enum<NoteStatus> Resolved;

		static NoteStatus()
		{
			// Unspecified is the empty-string default, which is not written out.
			Unspecified = new Enum<NoteStatus>("");
			Todo = new Enum<NoteStatus>("todo");
			Done = new Enum<NoteStatus>("done");
			// Resolved is stored as "deleted", so existing files keep that value for resolved
			// notes.
			Resolved = new Enum<NoteStatus>("deleted");
			Enum<NoteStatus>.SetDefault("");
		}

		private NoteStatus() {}
	}
}
