using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Xml;
using PtxUtils;
using SIL.Scripture;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using Paratext.Data.StudyBible;
using Paratext.Data.Users;
using System.ComponentModel;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// A comment.	Xml-serializable.
	/// </summary>
	public sealed class Comment : IComparable<Comment>, ICloneable
	{
		[XmlAttribute]
		public string Thread;
		[XmlAttribute]
		public string User;
		[XmlAttribute("VerseRef")]
		public string VerseRefStr;
		public int StartPosition;
		public Enum<NoteConflictType> ConflictType;
		public string[] ConflictMessageDetails;
		public string AssignedUser;
		public string ReplyToUser;
		public string Shared;
		[XmlElement("AcceptedChangeXml")]
		public string AcceptedChangeXmlStr;
		[XmlElement]
		public string ConflictResolutionAction;

		/// <summary>
		/// Used as a delimiter between the fields in the Reattached property.
		/// It is unlikely to appear in any of the data, but there's a possibility that the
		/// any of the text fields may contain it.  (Such conflicts should be handled by the code
		/// that reads this field.
		/// </summary>
		public const char fieldSeparator = '\xfffc';

		/// <summary>
		/// Where a note has been reattached to, the Reattached attribute is used in place or <see cref="VerseRefStr" />
		/// to record where the note is. The format of Reattached is as follows;
		/// <para />
		/// {VerseRef}fffc{SelectedText}fffc{StartPosition}fffc{ContextBefore}fffc{ContextAfter}
		/// where fffc is <see cref="fieldSeparator" />
		/// <para/>
		/// If the fffc delimeter is found in the VerseRef leave that field alone and don't worry about the rest.
		/// </summary>
		public string Reattached;

		private int[] tagsAdded = null;
		private int[] tagsRemoved = null;
		/// <summary>
		/// A default VerseRef marks the cache as empty; VerseRef parses VerseRefStr on first use.
		/// </summary>
		private VerseRef cachedRef = new VerseRef();
		private ScriptureSelection cachedReattachedLoc = null;
		private string biblicalTermId;
		private string contentStr;

		/// <summary>
		/// Contents element. When serializing, allow any well-formed XML using an XmlElement.	Other XML
		/// editing frameworks will have to be adapted if they use a different base class, but it's
		/// hard to otherwise serialize arbitrary XML.
		/// </summary>
		[XmlAnyElement]
		public XmlElement Contents
		{
			get
			{
				// Contents is kept as an XML string, and each get parses a new document, so
				// changes to the returned element are lost unless it is assigned back.
				if (contentStr == null)
					return null;

				var doc = new XmlDocument {PreserveWhitespace = true};
				doc.LoadXml(contentStr);
				return doc.DocumentElement;
			}

			set
			{
				contentStr = value != null ? value.OuterXml : null;
			}
		}
		/// <summary>
		/// User-selected text in scripture when comment created (may be empty if no text selected)
		/// </summary>
		public string SelectedText = "";

		/// <summary>
		/// String prior to selected text, preceding \n or \r, if any
		/// </summary>
		public string ContextBefore = "";

		/// <summary>
		/// String after selected text, following \n or \r, if any
		/// </summary>
		public string ContextAfter = "";
		public Enum<NoteStatus> Status = NoteStatus.Unspecified;
		public Enum<NoteType> Type = NoteType.Normal;

		/// <summary>
		/// Language of this comment - e.g. "en".
		/// </summary>
		[XmlAttribute]
		public string Language = "";

		public string Verse = "";

		[XmlIgnore]
		public string Id => $"{Thread}/{User}/{Date}";

		private Comment() // private because this is only called for serialization
		{
			// Runs for deserialized comments as well; the serializer then overwrites Thread and
			// Date with the stored values.
			Thread = CreateThreadId();
			DateTime = DateTimeOffset.Now;
			Fields = new List<CommentField>();
		}

		public Comment(ParatextUser user)
			: this()
		{
			User = user.Name;
		}

		/// <summary>
		/// Biblical term ID
		/// </summary>
		public string BiblicalTermId
		{
			get { return biblicalTermId; }
			set { biblicalTermId = NormalizeIdIfNeeded(value); }
		}

		/// <summary>
		/// ExtraHeadingInfo stores additional information that may be shown in the heading of a
		/// Biblical Term note. Currently, it stores the lemma, language, transliteration and gloss
		/// of the term. The first and last of these are needed to make sure that the note is
		/// shown when it should be on the current term, as the tWS ID does not vary with those.
		/// </summary>
		[XmlIgnore]
		public TermNoteHeadingInfo ExtraHeadingInfo
		{
			get { return new TermNoteHeadingInfo(ExtraHeadingInfoInternal); }
			set { ExtraHeadingInfoInternal = value != null ? value.ToString() : null; }
		}

		/// <summary>
		/// Backing variable for ExtraHeadingInfo
		/// </summary>
		[XmlElement("ExtraHeadingInfo")]
		public string ExtraHeadingInfoInternal;

		/// <summary>
		/// Indication that this note should not be shown in the main text window (applies only to
		/// note types associated with a broader interface; currently includes Biblical Term notes
		/// and notes about specific languages. The current text window, which depends on a stored
		/// position for any note, can only handle one position for each note for any thread ID, if
		/// the user marks that some threads should not be shown, they are marked with
		/// HideInTextWindow. They get created even if not needed as soon as any Biblical Term note
		/// has been recorded, and set to false if a specific note would otherwise be recorded.
		/// </summary>
		public bool HideInTextWindow;

		/// <summary>
		/// ISO-timestamp of when note was created
		/// </summary>
		[XmlAttribute]
		public string Date
		{
			get
			{
				// The "o" round-trip format keeps the offset, so Parse gives back the same
				// instant.
				return DateTime.ToString("o");
			}
			set
			{
				DateTime = Parse(value);
			}
		}

		private DateTimeOffset Parse(string value)
		{
			try
			{
				return DateTimeOffset.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind);
			}
			catch (FormatException ex)
			{
				bool secondAttemptFailed = false;
				// Who knows what went wrong, try again and it should at least report the string that failed
				try
				{
					// Retry on the same value that failed to parse.
					return DateTimeOffset.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind);
				}
				catch
				{
					secondAttemptFailed = true;
				}
				// Gather some information to trace
				StringBuilder sb = new StringBuilder();
				try
				{
					sb.Append(string.Format("Current Culture is {0}\n", System.Globalization.CultureInfo.CurrentCulture));
					sb.Append(string.Format("Current Culture Calendar is {0}\n", System.Globalization.CultureInfo.CurrentCulture.Calendar));
					sb.Append(string.Format("Current Culture DateTimeFormat is {0}\n", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat));
					sb.Append(string.Format("Current Culture DisplayName is {0}\n", System.Globalization.CultureInfo.CurrentCulture.DisplayName));
					sb.Append(string.Format("ENV(TZ) = {0}", System.Environment.GetEnvironmentVariable("TZ")));
					sb.Append(string.Format("ENV(LC_TIME) = {0}", System.Environment.GetEnvironmentVariable("LC_TIME")));
					sb.Append(string.Format("Current Date and Time = {0}", System.DateTime.Now));
				}
				catch
				{
					// Ignore any problems in extra information that should help diagnose and interpret this exception
				}

				System.Diagnostics.Trace.TraceError($"FB35593 Could not Parse '{value}' secondAttemptFailed = {secondAttemptFailed} extraInfo = {sb}", ex);
				// The fallback parse works on the value that failed.
				return PtxUtils.DateTimeOffsetExtensions.FallBackParse(value);
			}
		}

		[XmlIgnore]
		public DateTimeOffset DateTime { get; set; }

		[XmlElement("Field")]
		public List<CommentField> Fields;

		[XmlElement("TagAdded")]
		public string[] TagsAdded
		{
			get
			{
				if (tagsAdded == null)
					return null;
				return tagsAdded.Select(t => t.ToString()).ToArray();
			}
			set
			{
				tagsAdded = value != null ? ChangeTagValuesToInts(value).ToArray() : null;
			}
		}

		[XmlElement("TagRemoved")]
		public string[] TagsRemoved
		{
			get
			{
				if (tagsRemoved == null)
					return null;
				return tagsRemoved.Select(t => t.ToString()).ToArray();
			}
			set
			{
				tagsRemoved = value != null ? ChangeTagValuesToInts(value).ToArray() : null;
			}
		}

		private static IEnumerable<int> ChangeTagValuesToInts(IEnumerable<string> tagValues)
		{
			if (tagValues != null)
			{
				foreach (string strInt in tagValues)
				{
					int t;
					// Tag values that do not parse as invariant integers are dropped without
					// error.
					if (int.TryParse(strInt, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out t))
						yield return t;
				}
			}
		}

		[XmlIgnore]
		public VerseRef VerseRef
		{
			get
			{
				if (cachedRef.IsDefault)
				{
					string strRef = VerseRefStr;
					// Sometimes the verseRef attribute is not well formed, when it has detached information about one
					// or more versions of this note.  We really only care about the real current VerseRef so we will
					// strip off all the extra information for the purposes of getting the VerseRef
					if (strRef.Contains('/'))
					{
						int iLoc = strRef.IndexOf('/');
						strRef = strRef.Substring(0, iLoc);
					}
					cachedRef = new VerseRef(strRef);
				}
				return cachedRef;
			}
		}

		[XmlIgnore]
		public ScriptureSelection ReattachedLocation
		{
			get
			{
				if (cachedReattachedLoc != null)
					return cachedReattachedLoc;
				if (Reattached != null)
				{
					string[] values = Reattached.Split(fieldSeparator);
					// Only the five-part form is parsed; any other count, or a parse failure,
					// falls back to the comment's own VerseRef.
					if (values.Length == 5)
					{
						ErrorUtils.IgnoreErrors("Bad reattacment values can be ignored", () =>
						{
							VerseRef verseRef = new VerseRef(values[0]);
							string selectedText = values[1];
							int startPosition = Int32.Parse(values[2]);
							string contextBefore = values[3];
							string contextAfter = values[4];
							cachedReattachedLoc = new ScriptureSelection(verseRef, selectedText, startPosition, contextBefore, contextAfter);
						});
					}
					if (cachedReattachedLoc == null)
						cachedReattachedLoc = new ScriptureSelection(VerseRef);
				}
				return cachedReattachedLoc;
			}
		}
		/// <summary>
		/// Whether comment has no user input in it (but may still have selected text?)
		/// </summary>
		[XmlIgnore]
		public bool IsBlank
		{
			get
			{
				// Selected text does not count; a comment with only a selection is still blank. A
				// trailing U+FEFF is trimmed so it alone does not count as content.
				return Status == NoteStatus.Unspecified &&
					   (tagsRemoved == null || tagsRemoved.Length == 0) &&
					   (tagsAdded == null || tagsAdded.Length == 0) &&
					   (Contents == null || Contents.InnerText.Trim().Trim('\uFEFF') == "") &&
					   (Fields == null || Fields.Count == 0);
			}
		}

		[XmlIgnore]
		public IEnumerable<int> TagsAddedIds
		{
			get { return tagsAdded ?? Enumerable.Empty<int>(); }
			// A null value throws here, unlike the string-array setters, which accept null.
			set { tagsAdded = value.ToArray(); }
		}

		[XmlIgnore]
		public IEnumerable<int> TagsRemovedIds
		{
			get { return tagsRemoved ?? Enumerable.Empty<int>(); }
			set { tagsRemoved = value.ToArray(); }
		}

		[XmlIgnore]
		public XmlNode AcceptedChangeXml
		{
			get
			{
				if (AcceptedChangeXmlStr == null)
					return null;

				var doc = new XmlDocument();
				doc.PreserveWhitespace = true;
				try
				{
					// The stored value is an XML fragment, so it is wrapped in a root element to
					// parse; failure is logged and gives null.
					doc.LoadXml("<contents>" + AcceptedChangeXmlStr + "</contents>");
					return doc.DocumentElement;
				}
				catch (Exception e)
				{
					Trace.TraceWarning($"Could not load AcceptedChangeXml: {AcceptedChangeXmlStr}\nError: {e}");
					return null;
				}
			}
		}

		[DefaultValue(null)]
		public Paratext.Data.StudyBible.UsfmModify ContentsUsfmModify;	// Present only in Study Bible Addition projects
		[DefaultValue(null)]
		public Paratext.Data.StudyBible.UsfmModify AcceptedUsfmModify; // Present only in Study Bible Addition projects when notes have been merged

		#region Commands

		[XmlIgnore]
		public bool Deleted
		{
			get { return GetField("commentDeleted") != null; }
			set { SetField("commentDeleted", value ? "true" : null); }
		}

		[XmlIgnore]
		public int VersionNumber
		{
			get
			{
				string val = GetField("versionNumber");
				if (val == null)
					return 0;
				// Throws if the stored field is not an integer.
				return int.Parse(val);
			}
			set { SetField("versionNumber", value.ToString()); }
		}

		[XmlIgnore]
		public string ExternalUser
		{
			get { return GetField("externalUser"); }
			set { SetField("externalUser", value); }
		}

		/// <summary>
		/// Add text to comment. Appends to existing text if any.
		/// </summary>
		public void AddTextToContent(string text, bool append)
		{
			XmlElement paratextCommentNode = GetOrCreateCommentNode();
			// Escaping comes before the tags are added, so markup in the text cannot become
			// elements. Each line break starts a new paragraph: "a\nb" becomes "<p>a</p><p>b</p>".
			text = SecurityElement.Escape(text) ?? "";
			text = "<p>" + text.Replace("\r", "").Replace("\n", "</p><p>") + "</p>";
			if (paratextCommentNode.InnerXml.Length == 0)
				paratextCommentNode.InnerXml = text;
			else
			{
				XmlNodeList paragraphs = paratextCommentNode.SelectNodes("//p");
				// Existing content with no paragraphs is wrapped in one first, so old and new text
				// stay at the same level.
				if (paragraphs == null || paragraphs.Count == 0)
					paratextCommentNode.InnerXml = "<p>" + paratextCommentNode.InnerXml + "</p>";
				if (append)
					paratextCommentNode.InnerXml += text;
				else
					paratextCommentNode.InnerXml = text + paratextCommentNode.InnerXml;
			}
			Contents = paratextCommentNode;
		}

		public void RemoveField(string field)
		{
			Fields.RemoveAll(f => f.Name == field);
		}

		public void SetField(string name, string value)
		{
			if (value == null)
			{
				RemoveField(name);
			}
			else
			{
				List<CommentField> fields = Fields ?? new List<CommentField>();
				var field = fields.FirstOrDefault(c => c.Name == name);
				if (field == null)
				{
					field = new CommentField(name, "");
					fields.Add(field);
				}
				field.Value = value;
				Fields = fields;
			}
		}

		/// <summary>
		/// Compare comments, by chapter & verse.	Add secondary criterion
		/// to ensure stability in sorting, but otherwise
		/// don't want compare based on time since we already have separate code
		/// to create multiple threads at a given location (using the same CommentList).
		/// </summary>
		/// <returns></returns>
		public int CompareTo(Comment other)
		{
			// sort threads together
			if (Thread == other.Thread)
				return DateTime.CompareTo(other.DateTime);
			// Otherwise, sort by verse ref (thread is grouping within a reference)
			int cmp;
			// Equal reference strings skip the VerseRef parse and fall through to position.
			if (VerseRefStr != other.VerseRefStr)
			{
				cmp = VerseRef.CompareTo(other.VerseRef);
				if (cmp != 0)
					return cmp;
			}
			// Sort based on where in the verse comment is
			cmp = StartPosition - other.StartPosition;
			if (cmp != 0)
				return cmp;

			// Sort long connected texts first
			int thisTextLength = SelectedText?.Length ?? 0;
			// Longer selections sort first: lengths 10 and 4 give a negative result for the longer
			// one.
			cmp = (other.SelectedText?.Length ?? 0) - thisTextLength;
			if (cmp != 0)
				return cmp;

			// Thread ids break the last tie, which keeps sorting stable.
			return string.Compare(Thread, other.Thread, StringComparison.Ordinal);
		}

		public void SetElementValue(CommentElementType type, string value)
		{
			switch (type)
			{
				case CommentElementType.AssignedUser:
					AssignedUser = value;
					break;
				case CommentElementType.ReplyToUser:
					ReplyToUser = value;
					break;
				case CommentElementType.SharedStatus:
					Shared = value;
					break;
			}
		}

		public XmlElement GetOrCreateCommentNode()
		{
			XmlElement commentNode = Contents;
			if (commentNode == null)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<Contents />");
				commentNode = doc.DocumentElement;
				Contents = commentNode;
			}
			return commentNode;
		}
		#endregion

		// Used when calculating patch moves
		public object Clone()
		{
			Comment comment = (Comment)MemberwiseClone();
			// Contents is reassigned from a clone, so the copy does not share XML with the
			// original.
			comment.Contents = (XmlElement)Contents?.Clone();
			if (tagsAdded != null)
				comment.tagsAdded = (int[])tagsAdded.Clone();
			if (tagsRemoved != null)
				comment.tagsRemoved = (int[])tagsRemoved.Clone();
			if (Fields != null)
			{
				comment.Fields = new List<CommentField>();
				foreach (CommentField field in Fields)
					comment.Fields.Add(new CommentField(field.Name, field.Value));
			}
			return comment;
		}

		public override string ToString()
		{
			return VerseRefStr + ": " + (Contents != null ? Contents.InnerXml : "");
		}

		public void UpdateVersification(ScrVers versification)
		{
			// Only the cached reference is changed; VerseRefStr stays as it was.
			if (VerseRef.Versification != versification)
				cachedRef.Versification = versification;
		}

		/// <summary>
		/// Returns a hash code based on thread, user and date.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			Comment other = obj as Comment;
			return other != null && other.Id == Id;
		}

		/// <summary>
		/// Create an ID for a comment thread.  It's a hex guid that will be one of the basic multilingual plane characters
		/// in UTF8.
		/// </summary>
		public static string CreateThreadId()
		{
			// Only 32 bits of the GUID are kept, so this gives at most 8 hex digits, e.g.
			// "1a2b3c4d".
			return $"{Guid.NewGuid().GetHashCode():x}";
		}

		/// <summary>
		/// Normalize the ID, except for the specific IDs that must be kept exactly as they are.
		/// </summary>
		private static string NormalizeIdIfNeeded(string id)
		{
			// These ids are returned exactly as given and never normalized; all others are
			// normalized, and null stays null.
			return id == "מַשָּׂא" || id == "מַשָּׂא" ? id : id?.Normalize();
		}

		private string GetField(string fieldName)
		{
			// Unlike SetField, this throws when Fields is null.
			var field = Fields.FirstOrDefault(f => f.Name == fieldName);
			return field?.Value;
		}
	}

	/// <summary>
	/// Contains the information needed to display the heading of a Biblical Term note.
	/// Additional consumers may be added later here.
	/// </summary>
	public sealed class TermNoteHeadingInfo
	{
		/// <summary>
		/// Lemma is the name of the term
		/// </summary>
		public readonly string Lemma;
		/// <summary>
		/// Language is the language the term originates from, such as Greek
		/// </summary>
		public readonly string Language;
		/// <summary>
		/// Transliteration is the pronunciation of the term in the Latin alphabet
		/// </summary>
		public readonly string Transliteration;
		/// <summary>
		/// Gloss is the English equivalent of the main concept of the term.
		/// </summary>
		public readonly string Gloss;

		/// <summary>
		/// Construct the Heading Info from a string in the appropriate form. This is the format
		/// it is recorded in the comment file.
		/// </summary>
		public TermNoteHeadingInfo(string termInfoStr)
		{
			string[] info = termInfoStr?.Split(Comment.fieldSeparator) ?? new string[0];
			// Any string without exactly four parts leaves all four fields null.
			if (info.Length == 4)
			{
				Lemma = info[0];
				Language = info[1];
				Transliteration = info[2];
				Gloss = info[3];
			}
		}

		/// <summary>
		/// Convenience overload to construct a Heading Info from its constituent parts
		/// </summary>
		public TermNoteHeadingInfo(string lemma, string language, string transliteration, string gloss)
		{
			Lemma = lemma;
			Language = language;
			Transliteration = transliteration;
			Gloss = gloss;
		}

		/// <summary>
		/// Gets the Heading Info formatted as a value that can be stored in the comment file
		/// </summary>
		public override string ToString()
		{
			return Lemma + Comment.fieldSeparator +
				Language + Comment.fieldSeparator +
				Transliteration + Comment.fieldSeparator +
				Gloss;
		}
	}

	/// <summary>
	/// Represents a field on a note.	Used for getting and setting values as desired.
	/// </summary>
	public sealed class CommentField
	{
		[XmlAttribute]
		public string Name;

		[XmlText]
		public string Value;

		/* XmlSerializer needs a parameterless constructor. */
		public CommentField()
		{
			Value = "";
		}

		public CommentField(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}

	/// <summary>
	/// What type of note this is
	/// </summary>
	public sealed class NoteType : EnumType
	{
		/// <summary>
		/// Normal note
		/// </summary>
		public static readonly Enum<NoteType> Normal = new Enum<NoteType>("");
		/// <summary>
		/// Conflicted note
		/// </summary>
		public static readonly Enum<NoteType> Conflict = new Enum<NoteType>("conflict");

		/// <summary>
		/// Unspecified note
		/// </summary>
		public static readonly Enum<NoteType> Unspecified = new Enum<NoteType>(null);

		static NoteType()
		{
			Enum<NoteType>.SetDefault("");
		}

		private NoteType()
		{ }
	}
}
