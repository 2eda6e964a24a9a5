using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// One revision of a repository, as the revision style file (HgResources/Mercurial/revisionStyle.sty)
	/// prints it.
	/// </summary>
	public sealed class HgRevision
	{
		/// <summary>
		/// The revision's full id (node).
		/// </summary>
		public string Id;

		/// <summary>
		/// The revision's number in this repository only.
		/// </summary>
		public int LocalRevisionNumber;

		/// <summary>
		/// The user who committed the revision.
		/// </summary>
		public string User;

		/// <summary>
		/// The commit time as printed (RFC 3339); see <see cref="CommitTimeStamp"/>.
		/// </summary>
		public string Date;

		/// <summary>
		/// The commit message.
		/// </summary>
		public string Description;

		/// <summary>
		/// The id of the revision this one is compared with to see what it changed (its first parent).
		/// </summary>
		public string DefaultDiffRevision;

		/// <summary>
		/// The local numbers of the revision's parents (two for a merge).
		/// </summary>
		[XmlArrayItem("Rev")]
		public List<int> ParentRevNumbers = new List<int>();

		/// <summary>
		/// The files (relative paths) the revision added, changed or removed.
		/// </summary>
		[XmlArrayItem("File")]
		public List<string> AffectedFileNames = new List<string>();

		/// <summary>
		/// The commit time.
		/// </summary>
		[XmlIgnore]
		public DateTimeOffset CommitTimeStamp => Hg.ParseRfc3339Date(Date);
	}
}
