using System.Xml.Serialization;
using PtxUtils;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// One study-bible addition: a change (<see cref="Type"/>, <see cref="UsfmContent"/>) made to
	/// the base text at its <see cref="Attachment"/>. Kept in StudyBibleAdditions.xml.
	/// </summary>
	public class UsfmModify
	{
		/// <summary>The addition's id; edited versions of an addition keep it.</summary>
		[XmlAttribute("guid")]
		public string Guid;

		/// <summary>What the addition does.</summary>
		[XmlAttribute("type")]
		public ModificationType Type;

		/// <summary>Where the addition sits in the base text.</summary>
		public UsfmAttachment Attachment = new UsfmAttachment();

		/// <summary>The USFM added, or put in place of the paragraph or note.</summary>
		[XmlElement("Usfm")]
		public string UsfmContent;

		/// <summary>True once the addition has been removed from its project.</summary>
		[XmlIgnore]
		public bool Deleted;

		/// <summary>
		/// A copy sharing nothing with this one; unless <paramref name="keepGuid"/> it gets a new id.
		/// </summary>
		public UsfmModify DeepClone(bool keepGuid)
		{
			UsfmModify clone = Memento.Clone(this);
			clone.Deleted = Deleted;
			if (!keepGuid)
				clone.Guid = System.Guid.NewGuid().ToString();
			return clone;
		}

		/// <summary>True when both have the same id, type, content and attachment.</summary>
		public override bool Equals(object obj)
		{
			return obj is UsfmModify other && Guid == other.Guid && Type == other.Type &&
				UsfmContent == other.UsfmContent && Equals(Attachment, other.Attachment);
		}

		/// <summary>Hash of the id.</summary>
		public override int GetHashCode()
		{
			return (Guid ?? "").GetHashCode();
		}
	}
}
