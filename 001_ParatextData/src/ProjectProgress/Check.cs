using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using SIL.Scripture;

using Paratext.Data.Checking;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.Users;

using PtxUtils;

using static Paratext.Data.ProjectComments.CommentTags;

using static NetLoc.Localizer;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A check that is automatically detected by the Paratext progress system.
	/// </summary>
	public sealed class Check : TaskBase
	{
		/// <summary>
		/// Used to get a description of an Interlinear Gloss check. Used to ensure consistency between
		/// Glosser for Paratext and Paratext.
		/// </summary>
		/// <param name="languageId">Interlinear language id to use, or null for the unspecified language.</param>
		/// <param name="languageIdHtmlFormat">Formatting for language id html source which can be passed in
		/// as something like &lt;b>{0}&lt;/b>.</param>
		public static string GetInterlinearGlossesCheckDescription(string languageId, string languageIdHtmlFormat = "{0}")
		{
			// The language id is formatted first so callers can wrap only the id in markup; an
			// empty or null id shows the localized "none" instead.
			return string.Format(Str("Check_1", "Interlinear glosses approved ({0})"),
				string.Format(languageIdHtmlFormat, (!string.IsNullOrEmpty(languageId)) ? languageId : Str("Check_2", "none")));
		}

		/// <summary>
		/// Constructor for serialization
		/// </summary>
		public Check()
		{
			// Every constructor path must create the dictionary, since DeepEquals compares it and
			// serialization may leave it unset otherwise.
			PostponedBooks = new SerializableDictionary<int, PostponedBook>();
		}

		/// <summary>
		/// Constructor for creating new checks
		/// </summary>
		public Check(Enum<TaskType> type, Enum<CheckType> checkType, string details) : this()
		{
			if (type == TaskType.BasicCheck)
			{
				// A basic check is identified by checkType alone, so a missing checkType or any
				// details are rejected.
				if (checkType == Enum<CheckType>.Null || details != null)
					throw new ArgumentException("Basic Checks must specifiy checkType and cannot have details");
			}
			// Non-basic checks are identified by type and details, so a checkType here would make
			// two descriptions of one check.
			if (type != TaskType.BasicCheck && checkType != Enum<CheckType>.Null)
				throw new ArgumentException("Only Basic Checks can specify checkType");

			Id = Guid.NewGuid().ToString();
			Type = type;
			BasicCheckType = checkType;
			Details = details;
		}

		/// <summary>
		/// The type of basic check, if Task == BasicCheck
		/// This is the old way of storing this information in the file.
		/// Can be null if we don't know anymore.
		/// </summary>
		public Enum<CheckType> BasicCheckType { get; set; }

		/// <summary>
		/// Extra details, if any, about this check.  Task and details combined identify what type of check this is.
		/// (But see IsMatch()).
		/// Details is null for a basic check.  It identifies what kind of basic check this is.
		/// For new (2007B+) spellcheck tasks details are "SpellCheckIncorrect" or "SpellCheckUnknown".
		/// For new (2007B+) backtranslation tasks details are volume name and "ChaptersVerses" or "Status".
		/// Details is null for all other checks so far
		/// </summary>
		public string Details { get; set; }

		/// <summary>
		/// Books whose checks are postponed, keyed by book number.
		/// </summary>
		public SerializableDictionary<int, PostponedBook> PostponedBooks { get; set; }

		/// <summary>
		/// Serialized object has some setting in it that isn't relevant to this version.
		/// </summary>
		public override bool IsUnrecognized => base.IsUnrecognized ||
			((Type == TaskType.BasicCheck) ? !Enum<CheckType>.IsKnownValue(BasicCheckType) :
			(Type.IsManual() || !Enum<TaskType>.IsKnownValue(Type)));

		/// <summary>
		/// Returns a description of this check
		/// </summary>
		public string GetDescription(ScrText scrText)
		{
			// Basic checks carry their kind in BasicCheckType, so its name is passed where other
			// types pass Details.
			return GetDescriptionForType(Type, (Type == TaskType.BasicCheck) ? BasicCheckType.ToString() : Details, scrText);
		}

		/// <summary>
		/// Returns a description of this check for the type and details
		/// </summary>
		public static string GetDescriptionForType(Enum<TaskType> type, string details, ScrText scrText)
		{
			if (type == TaskType.BasicCheck)
				return new Enum<CheckType>(details).ToLocalizedString();
			if (type == TaskType.SpellCheckIncorrect)
				return Str("Check_3", "Words with Incorrect spelling status");
			if (type == TaskType.SpellCheckUnknown)
				return Str("Check_4", "Words with Undecided spelling status");
			if (type == TaskType.SpellingNoteCheck)
				return Str("Check_5", "Spelling Discussion Notes");
			if (type == TaskType.RenderingNoteCheck)
				return Str("Check_6", "Rendering Discussion Notes");
			if (type == TaskType.PassageCheck)
				return Str("Check_7", "Parallel Passages");
			if (type == TaskType.InterlinearGlosses)
				return GetInterlinearGlossesCheckDescription(details);
			if (type == TaskType.BiblicalTermRenderings)
				return Str("Check_8", "Biblical Terms renderings found");
			if (type == TaskType.NotesAssignedToMeCheck)
				return Str("Check_9", "Project Notes (all assigned to me)");

			if (type == TaskType.DerivedStatus)
				return string.Format(Str("Check_10", "Out of Date Verses ({0})"), scrText?.Name);

			if (type == TaskType.BackTranslationChapterVerse)
			{
				if (details == null)
					return Str("Check_12", "Back translation verse check");
				// Details may hold several fields separated by '|'; only the first, the volume
				// name, is shown.
				return string.Format(Str("Check_11", "Back translation ({0}) verse check"),
					details.Split('|')[0]);
			}

			if (type == TaskType.BackTranslationStatus)
			{
				if (details == null)
					return Str("Check_14", "Back translation status complete");
				return string.Format(Str("Check_13", "Back translation ({0}) status complete"),
					details.Split('|')[0]);
			}

			if (type == TaskType.NoteCheck || type == TaskType.DerivedProjectNoteCheck)
			{
				CommentTag tag = null;
				ScrText notesScrText = null;
				if (scrText != null)
				{
					string tagIndex;
					if (type == TaskType.DerivedProjectNoteCheck)
					{
						// For derived note checks details are "project|tagIndex"; a missing second
						// field leaves the tag unknown.
						var detailParts = details.Split('|');
						// If the named project isn't found, notesScrText stays null and the
						// description falls back to "Unknown" and "UNK".
						notesScrText = ScrTextCollection.Find(detailParts[0]);
						tagIndex = detailParts.Length > 1 ? detailParts[1] : null;
					}
					else
					{
						notesScrText = scrText;
						tagIndex = details;
					}

					if (notesScrText != null)
					{
						var tags = Get(notesScrText);
						if (!string.IsNullOrEmpty(tagIndex))
							tag = tags.Get(int.Parse(tagIndex));
					}
				}
				var tagName = (tag != null) ? tag.Name : Str("Check_15", "Unknown");

				return type == TaskType.NoteCheck ? string.Format(Str("Check_16", "Project Notes ({0})"), tagName)
					: string.Format(Str("Check_17", "Derived Project Notes ({0} - {1})"), tagName, notesScrText?.Name ?? "UNK");
			}

			return Str("Check_18", "Unrecognized Check");
		}


		/// <summary>
		/// Determines if two checks are considered identical and can be merges (usually Task and Details must be equal).
		/// </summary>
		public override bool DeepEquals(TaskBase other)
		{
			// The cast throws if other isn't a Check, so callers must only compare checks with
			// checks.
			var check = (Check)other;
			return
				base.DeepEquals(other) &&
				BasicCheckType == check.BasicCheckType &&
				Details == check.Details &&
				ListUtils.KeyedSetsEqual(PostponedBooks, check.PostponedBooks);
		}

		/// <summary>
		/// Required because we override Equals(object) in base class
		/// </summary>
		public override bool Equals(object obj)
		{
			// Important in order to avoid infinite loop because == eventually calls base.Equals()
			var other = obj as Check;
			// Postponed books are left out so two checks for the same kind compare equal while
			// their postponements differ; DeepEquals covers those.
			return
				other != null &&
				Type == other.Type &&
				BasicCheckType == other.BasicCheckType &&
				Details == other.Details;
		}

		/// <summary>
		/// Required because we override Equals
		/// </summary>
		public override int GetHashCode()
		{
			// Uses the same fields as Equals, so equal checks always hash alike.
			var detailsHash = (Details != null) ? Details.GetHashCode() : BasicCheckType.GetHashCode();
			return Type.GetHashCode() ^ detailsHash;
		}

		/// <summary>
		/// Returns true if these values identify this check as this type of check.
		/// Note: for historical reasons in projects before version 200711,
		/// "Verses" and "Status" checks aren't uniquely identified by task and details.
		/// </summary>
		public bool IsMatch(string type, string details)
		{
			if (Type.ToString() != type) return false;

			if (Type.Equals(TaskType.BasicCheck))
				// for BasicChecks, must compare BasicCheckType against details
				return (BasicCheckType.ToString() == details);

			// The language is held elsewhere for interlinear checks, so any details match once the
			// type agrees.
			if (Type.Equals(TaskType.InterlinearGlosses))
				// for InterlinearGloss tasks, the language is specified in other ways
				return true;

			return (Details == details);
		}

		/// <summary>Returns a string that represents the current check</summary>
		public override string ToString()
		{
			// No project is passed, so note checks show "Unknown" tags and derived-status checks
			// an empty name.
			return GetDescription(null);
		}

		/// <summary>
		/// Returns true if the user has the permission needed for this type of check.
		/// </summary>
		public bool UserHasPermission(ScrText scrText, string userName)
		{
			// Only types whose users come from permissions answer here; others always return
			// false.
			if (scrText == null || !Type.UsersAssignedByPermission())
				return false;

			// Spelling note checks need spelling permission; every other permission-based type
			// needs renderings permission.
			return scrText.Permissions.CanEdit(Type == TaskType.SpellingNoteCheck ?
				PermissionType.Spellings : PermissionType.Renderings, userName);
		}

		/// <summary>
		/// For special cases, get the list of users with the permission for this type of check.
		/// </summary>
		public IEnumerable<string> GetUsersWithPermission(ScrText scrText)
		{
			if (scrText == null)
				yield break;

			if (!Type.UsersAssignedByPermission())
				yield break;

			PermissionType permission = Type == TaskType.SpellingNoteCheck ?
				PermissionType.Spellings : PermissionType.Renderings;
			foreach (var user in scrText.Permissions.Users)
			{
				if (scrText.Permissions.CanEdit(permission, user.UserName))
					yield return user.UserName;
			}
		}
	}

	/// <summary>
	/// Houses details about a book that is in a stage that is finished</summary>
	public class PostponedBook
	{
		/// <summary>
		/// Book number
		/// </summary>
		[XmlAttribute("book")]
		public int BookNum { get; set; }

		/// <summary>
		/// Stage this book was in
		/// </summary>
		[XmlAttribute("stageid")]
		public string StageId { get; set; }

		/// <summary>
		/// Reason why this book was postponed
		/// </summary>
		[XmlText]
		public string Reason { get; set; }

		/// <summary>
		/// For serialization
		/// </summary>
		private PostponedBook() { }
		/// <summary>
		/// Constructor
		/// </summary>
		public PostponedBook(int bookNum, string stageId, string reason)
		{
			BookNum = bookNum;
			StageId = stageId;
			Reason = reason;
		}

		/// <summary>
		/// Required because this .Equals overrides a good and necessary base class implementation.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Important in order to avoid infinite loop because == eventually calls base.Equals()
			var other = obj as PostponedBook;
			return
				other != null &&
				BookNum == other.BookNum &&
				StageId == other.StageId &&
				Reason == other.Reason;
		}

		/// <summary>
		/// Required because we override Equals
		/// </summary>
		public override int GetHashCode()
		{
			// Only BookNum is hashed, which stays consistent with Equals since equal books share a
			// book number.
			return BookNum;
		}
	}
}
