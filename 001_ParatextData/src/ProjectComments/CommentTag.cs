using System;
using System.Xml.Serialization;
using NetLoc;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// Data object that defines a comment tag
	/// </summary>
	public sealed class CommentTag
	{
		/// <summary>ID used to indicate that a comment tag has NOT been defined.</summary>
		public const int notSetId = 0;
		/// <summary>
		/// This is the ID of the predefined To Do comment tag.  You can alter the icon used to
		/// represent the to do tag, but the name and other data are fixed for forward and backward
		/// compatibility.
		/// </summary>
		public const int toDoTagId = 1;
		/// <summary>Tag used to flag a conflict in a note (vs versions).</summary>
		public const int conflictTagId = -1;
		/// <summary>Icon name associated with the conflict tag.</summary>
		public const string conflictIconName = "conflict1";
		/// <summary>Tag used to flag a note as being a spelling query.</summary>
		public const int spellingTagId = -2;
		/// <summary>
		/// Tag used to flag a note as being a Biblical Term suggestion. Such a note has a fixed
		/// heading including the term its anchored to.
		/// </summary>
		public const int biblicalTermTagId = -3;
		/// <summary> Name of icon to use as a default if reading ParatextCommentTags.txt from an older project,
		/// or for ConsultantNotes projects, </summary>
		public const string defaultIconName = "01flag1";
		/// <summary> Name of icon to use as a default for new tags created for folks. </summary>
		public const string defaultConsultantIconName = "consultant3";
		/// <summary> Name of icon to use when creating a new tag in a GlobalConsultation project. </summary>
		const string defaultGlobalConsultantIconName = "globalconsultant3";
		/// <summary>Icon for biblical term tag.</summary>
		public const string biblicalTermIconName = "biblicalterm1";
		/// <summary>Icon for spelling tag.</summary>
		public const string spellingIconName = "spelling1";

		private int id;
		private string template;

		static CommentTag()
		{
			SpellingTag = CreateSpecialTag(spellingTagId,
				Localizer.Str("CommentTags_2", "Spelling?"), spellingIconName);
			BiblicalTermTag = CreateSpecialTag(biblicalTermTagId,
				Localizer.Str("CommentTags_3", "Rendering Discussion"), biblicalTermIconName);
			ConflictTag = CreateSpecialTag(conflictTagId,
				Localizer.Str("CommentTags_4", "Conflict"), conflictIconName);
		}

		private CommentTag()
		{
		}

		/// <summary>Create a CommentTag</summary>
		/// <param name="name">The name of the tag</param>
		/// <param name="icon">Name of the icon to show (from predefined list)</param>
		/// <param name="id">ID given to comment tag by ParatextCommentTags</param>
		public CommentTag(string name, string icon, int id=notSetId)
		{
			Name = name;
			Icon = icon;
			Id = id;
		}

		/// <summary>
		/// Create the spelling tag.
		/// </summary>
		[XmlIgnore]
		public static CommentTag SpellingTag { get; }

		/// <summary>
		/// Create the biblical term tag.
		/// </summary>
		[XmlIgnore]
		public static CommentTag BiblicalTermTag { get; }

		/// <summary>
		/// Create the conflict tag.
		/// </summary>
		[XmlIgnore]
		public static CommentTag ConflictTag { get; }

		/// <summary>
		/// Gets or sets the tag ID - this should always be set by the constructor
		/// If you are going to the trouble to set the ID, maybe you could use the above constructor?
		/// </summary>
		[XmlAttribute]
		public int Id
		{
			get { return id; }
			set
			{
				// An id can be assigned once, while it is still 0; any later change throws.
				if (id != notSetId)
					throw new InvalidOperationException("Comment tag ID can not be changed");

				id = value;
			}
		}

		/// <summary>
		/// Visible Name of the Comment tag, if it isn't set it will default to the name of the tag, otherwise it will
		/// default to whatever name is appropriate for the language
		/// </summary>
		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>The icon shown for notes using this tag.</summary>
		[XmlAttribute]
		public string Icon { get; set; }

		/// <summary>
		/// Gets or sets whether this tag is shown to the project's consultant user (or user's group)
		/// as a convenient way for him/her to resolve notes.
		/// </summary>
		[XmlAttribute]
		public bool CreatorResolve { get; set; }

		/// <summary>
		/// Storage location of the tag template, after loading from disk
		/// </summary>
		[XmlElement("Template")]
		public string SerializedTemplate
		{
			// On save, line breaks become <p> and carriage returns are dropped; on load, <p>
			// becomes the platform newline.
			get { return template?.Replace("\n", "<p>").Replace("\r", ""); }
			set { template = value?.Replace("<p>", Environment.NewLine); }
		}

		/// <summary>
		/// Get or Set the template associated with this comment tag
		/// </summary>
		[XmlIgnore]
		public string Template
		{
			get
			{
				return template;
			}
			set
			{
				template = value;
			}
		}

		/// <summary>
		/// Return the effective CSS id to use to refer to this tag.
		/// Reserved (negative) IDs are masked to a positive value.
		/// </summary>
		[XmlIgnore]
		public int CssId => id > 0 ? id : id & 0x8fff;

		/// <summary>
		/// Factory that creates a tag corresponding to the built-in To Do tag
		/// </summary>
		/// <returns></returns>
		public static CommentTag CreateToDoTag()
		{
			return CreateSpecialTag(toDoTagId, Localizer.Str("CommentTags_5", "To Do"), defaultIconName);
		}

		/// <summary>
		/// Compare this tag with another
		/// </summary>
		/// <param name="obj">Other tag</param>
		/// <returns>Whether the tags are equivalent</returns>
		/// <remarks>Note that this doesn't even compare by ID</remarks>
		public override bool Equals(object obj)
		{
			var other = obj as CommentTag;

			// Equality uses only name and icon, ignoring case; tags with different ids can
			// therefore compare equal.
			return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(Icon, other.Icon, StringComparison.OrdinalIgnoreCase);

		}

		/// <summary>
		/// Get a hash code that doesn't depend on ID
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Throws if Name or Icon is null, and is case sensitive while Equals ignores case.
			return Name.GetHashCode() ^ Icon.GetHashCode();
		}

		/// <summary>
		/// Simple string representation of this CommentTag
		/// </summary>
		/// <returns>String summary</returns>
		public override string ToString()
		{
			return string.Format("{0} ({1}) - {2} = {3}", Id, CssId, Name, Icon);
		}

		private static CommentTag CreateSpecialTag(int id, string localizedName, string iconName)
		{
			return new CommentTag(localizedName, iconName, id);
		}
	}
}
