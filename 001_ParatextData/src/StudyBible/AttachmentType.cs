/*
 * Defines the fixed set of attachment kinds as Enum<AttachmentType> values, each known by its
 * string; the empty string names both Unspecified and the default.
 */
using PtxUtils;

namespace Paratext.Data.StudyBible
{
	public sealed class AttachmentType : EnumType
	{
		static AttachmentType()
		{
			// The default is the empty string, the same string that Unspecified uses.
			Enum<AttachmentType>.SetDefault("");
		}

		/// <summary>
		/// The private constructor keeps the class from being created; it serves only as a type
		/// argument.
		/// </summary>
		private AttachmentType()
		{
		}

		public static readonly Enum<AttachmentType> Unspecified = new Enum<AttachmentType>("");
		public static readonly Enum<AttachmentType> Word = new Enum<AttachmentType>("Word");
		public static readonly Enum<AttachmentType> Paragraph = new Enum<AttachmentType>("Paragraph");
		public static readonly Enum<AttachmentType> Note = new Enum<AttachmentType>("Note");
		public static readonly Enum<AttachmentType> VerseStart = new Enum<AttachmentType>("VerseStart");
		public static readonly Enum<AttachmentType> VerseEnd = new Enum<AttachmentType>("VerseEnd");
		public static readonly Enum<AttachmentType> Selection = new Enum<AttachmentType>("Selection");
	}
}
