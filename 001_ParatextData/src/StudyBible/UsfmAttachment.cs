using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Where a study-bible addition (<see cref="UsfmModify"/>) sits in the base text: a verse, and
	/// in it a word (by its context), a selection, a paragraph or note marker, or the verse's start
	/// or end.
	/// </summary>
	public class UsfmAttachment
	{
		/// <summary>The kind of place attached to.</summary>
		public Enum<AttachmentType> Type;

		/// <summary>The verse, e.g. "GEN 1:3".</summary>
		[XmlAttribute("ref")]
		public string Reference;

		/// <summary>
		/// For a paragraph or note: its marker, or a run of paragraph markers separated by spaces
		/// ("p q1").
		/// </summary>
		[XmlAttribute("marker")]
		public string UsfmMarker;

		/// <summary>
		/// Which occurrence (from 0) in the verse of the word (<see cref="ContextBefore"/> or
		/// <see cref="ContextAfter"/>) or of the marker is meant.
		/// </summary>
		[XmlAttribute("dupIndex")]
		public uint DuplicatesIndexs;

		/// <summary>The word (or text) the addition follows.</summary>
		[XmlAttribute("before")]
		public string ContextBefore;

		/// <summary>The selected text of a selection attachment.</summary>
		[XmlAttribute("selected")]
		public string SelectedText;

		/// <summary>The word (or text) the addition precedes.</summary>
		[XmlAttribute("after")]
		public string ContextAfter;

		/// <summary>Offset in the verse text of a selection's start.</summary>
		[XmlAttribute("start")]
		public int StartPosition;

		/// <summary>
		/// True when the place attached to was no longer found in the base text; such an addition
		/// is applied only when asked for, at the end of its verse.
		/// </summary>
		[XmlAttribute("disconnected")]
		public bool Disconnected;

		/// <summary>The verse of the attachment in the versification of <paramref name="scrText"/>.</summary>
		public VerseRef GetVerseRef(ScrText scrText)
		{
			return new VerseRef(Reference, scrText.Settings.Versification);
		}

		/// <summary>True when both attach to the same place.</summary>
		public override bool Equals(object obj)
		{
			return obj is UsfmAttachment other && Type == other.Type && Reference == other.Reference &&
				UsfmMarker == other.UsfmMarker && DuplicatesIndexs == other.DuplicatesIndexs &&
				ContextBefore == other.ContextBefore && SelectedText == other.SelectedText &&
				ContextAfter == other.ContextAfter && StartPosition == other.StartPosition &&
				Disconnected == other.Disconnected;
		}

		/// <summary>Hash of the verse and marker.</summary>
		public override int GetHashCode()
		{
			return (Reference ?? "").GetHashCode() ^ (UsfmMarker ?? "").GetHashCode();
		}
	}
}
