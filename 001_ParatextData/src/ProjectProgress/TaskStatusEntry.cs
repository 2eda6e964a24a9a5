using System.Xml.Serialization;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// The status of a task for one book ("GEN") or one chapter ("GEN 3"), as stored in
	/// ProjectProgress.xml.
	/// </summary>
	public sealed class TaskStatusEntry
	{
		/// <summary>For serialization.</summary>
		private TaskStatusEntry()
		{
		}

		/// <summary>
		/// A status for the given book or chapter.
		/// </summary>
		internal TaskStatusEntry(string bookChapter)
		{
			BookChapter = bookChapter;
		}

		/// <summary>The book id, followed by a space and the chapter for a chapter's status.</summary>
		[XmlAttribute("bookChapter")]
		public string BookChapter;

		/// <summary>The status text (e.g. the revision at which the work was done).</summary>
		[XmlAttribute("status")]
		public string Status;

		/// <summary>When the status was set, in the round-trip ("o") format.</summary>
		[XmlAttribute("date")]
		public string Date;

		/// <summary>Whether the task is done for the book or chapter.</summary>
		[XmlAttribute("done")]
		public bool Completed;
	}
}
