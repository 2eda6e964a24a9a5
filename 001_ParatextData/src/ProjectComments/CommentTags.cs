using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NetLoc;
using Paratext.Data.Repository;
using PtxUtils;
using PtxUtils.Xml;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// This class stores the list of comment tags defined for a project in a file format readable
	/// by Paratext
	/// </summary>
	public class CommentTags : PersistedProjectFile
	{
		/// <summary>
		/// File name we will use for storing the comment tags
		/// </summary>
		public const string fileName = "CommentTags.xml";

		/// <summary>
		/// This class contains the bulk of tag data storage and management
		/// </summary>
		protected CommentTagList list;

		/// <summary>
		/// Loads the tags immediately, so an instance always has a list; a missing or unreadable
		/// file gives a list holding only To Do.
		/// </summary>
		protected CommentTags(ScrText scrText)
			: base(scrText, fileName)
		{
			Reload();
		}

		/// <summary>
		/// Get the CommentTags instance for a particular project.  This should only be used
		/// as an instance for the lifetime of a scope, as external changes will not necessarily
		/// make it into the resultant object.
		/// </summary>
		/// <param name="scrText"></param>
		/// <returns></returns>
		public static CommentTags Get(ScrText scrText)
		{
			// A cached instance can hold data older than the file on disk; see the summary above.
			return FromCache(scrText, fileName, file => new CommentTags(scrText));
		}

		/// <summary>
		/// Enumerates all comment tags, including reserved tags (not its reserved ids)
		/// If comment contains an unknown tag id, it will not be enumerated.
		/// </summary>
		/// <param name="includeConflict">Whether to include the conflict tag in the results</param>
		/// <param name="includeSpelling">Whether to include the spelling tag in the results</param>
		/// <param name="includeBiblicalTerm">Whether to include the biblical term tag</param>
		/// <returns>Collection of all tags (without Ids).</returns>
		public IEnumerable<CommentTag> GetAllTags(bool includeConflict = false, bool includeSpelling = false,
			bool includeBiblicalTerm = false)
		{
			// The project's own tags come first, then the requested reserved tags in the order
			// spelling, biblical term, conflict.
			foreach (var tag in list.AllTags)
				yield return tag;

			if (includeSpelling)
				yield return CommentTag.SpellingTag;

			if (includeBiblicalTerm)
				yield return CommentTag.BiblicalTermTag;

			if (includeConflict)
				yield return CommentTag.ConflictTag;
		}

		/// <summary>
		/// Return whether an id is a known one
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool IsKnown(int id)
		{
			return list.IsKnown(id);
		}

		/// <summary>
		/// Retrieve a tag definition by its tag id
		/// </summary>
		/// <param name="id">Numeric ID of the desired tag</param>
		/// <returns>Tag with the given id, or an 'Unknown' tag if that tag was not found.  null if passed null.</returns>
		public CommentTag Get(int id)
		{
			return list.Get(id);
		}

		/// <summary>
		/// Save a specific tag back to the comment tags
		/// </summary>
		/// <param name="tag">The tag to save</param>
		public void AddOrUpdate(CommentTag tag)
		{
			using (UpdateLock(true))
				list.AddOrUpdate(tag);
		}

		/// <summary>
		/// Remove a tag from the persisted comment tag list
		/// </summary>
		/// <param name="id">Numeric ID of the desired tag</param>
		public void Remove(int id)
		{
			using (UpdateLock(true))
				list.Remove(id);
		}

		/// <summary>
		/// Find tag Id given a tag from which only name and icon are guaranteed.
		/// </summary>
		/// <param name="tagToSearchFor"></param>
		/// <returns></returns>
		public int FindMatchingTag(CommentTag tagToSearchFor)
		{
			// Name matching ignores case and wins over icon matching; when neither matches, the To
			// Do tag id is returned.
			var match = GetAllTags(true, true, true).FirstOrDefault(t => t.Name.Equals(tagToSearchFor.Name, StringComparison.OrdinalIgnoreCase));
			if (match != null)
				return match.Id;

			match = GetAllTags(true, true, true).FirstOrDefault(t => t.Icon == tagToSearchFor.Icon);

			return (match ?? CommentTag.CreateToDoTag()).Id;
		}

		#region SerializedList class
		/// <summary>
		/// Class that contains the logic for information storage and manipulation of comment tags
		/// </summary>
		[XmlRoot("TagList")]
		public sealed class CommentTagList
		{
			/// <summary>
			/// Basic constructor
			/// </summary>
			public CommentTagList()
				: this(false)
			
			{
			}

			private readonly Dictionary<int, CommentTag> idToTagMap = new Dictionary<int, CommentTag>();
			/// <summary>
			/// New ids start at 2, because To Do takes id 1 and AddOrUpdate increments before
			/// assigning.
			/// </summary>
			private int lastId = 1;
			/// <summary>
			/// Placeholders for unknown ids are cached so that repeated lookups return the same
			/// object.
			/// </summary>
			private readonly Dictionary<int, CommentTag> unknownTagIds = new Dictionary<int, CommentTag>();

			internal CommentTagList(bool createTodoItem)
			{
				if (createTodoItem)
					idToTagMap.Add(CommentTag.toDoTagId, CommentTag.CreateToDoTag());
			}

			/// <summary>
			/// Collection of all the non-reserved tags including their reserved IDs
			/// </summary>
			[XmlIgnore]
			internal IEnumerable<CommentTag> AllTags => idToTagMap.Values;

			[XmlIgnore]
			internal int Count => idToTagMap.Count;

			/// <summary>
			/// Return ALL tags.  Die if duplicates of hte todo item tag ID are discovered.
			/// </summary>
			///p ublic so serializer can see us
			[XmlElement("Tag")]
			public CommentTag[] SerializedData
			{
				// An empty map is written as null, so no Tag elements appear in the file.
				get { return (idToTagMap.Count == 0) ? null : idToTagMap.Values.ToArray(); }
				set
				{
					// The deserializer may set this only once, on an empty list.
					if (idToTagMap.Count > 0)
						throw new InvalidOperationException("Can not change data on loaded collection");

					foreach (var tag in value)
						idToTagMap.Add(tag.Id, tag);

					// A file without the To Do tag gets one, so every loaded list holds id 1,
					// which Get relies on.
					if (!idToTagMap.ContainsKey(CommentTag.toDoTagId))
						idToTagMap.Add(CommentTag.toDoTagId, CommentTag.CreateToDoTag());
				}
			}

			/// <summary>
			/// Last ID used to create a comment tag
			/// </summary>
			[XmlElement("LastUsedID")]
			public int SerializedLastUsedId
			{
				get { return lastId; }
				set
				{
					// Guard for deserialization only: once the value differs from 1, any further
					// set throws.
					if (lastId != 1)
						throw new InvalidOperationException("LastId should only be set from the deserializer");

					lastId = value;
				}
			}

			/// <summary>
			/// Return tag given its id. If the id is unknown, return an unnamed tag.
			/// </summary>
			/// <param name="id"></param>
			/// <returns></returns>
			internal CommentTag Get(int id)
			{
				if (idToTagMap.TryGetValue(id, out CommentTag tag))
					return tag;

				if (unknownTagIds.TryGetValue(id, out tag))
					return tag;

				if (id == CommentTag.spellingTagId)
					return CommentTag.SpellingTag;

				if (id == CommentTag.conflictTagId)
					return CommentTag.ConflictTag;

				if (id == CommentTag.biblicalTermTagId)
					return CommentTag.BiblicalTermTag;

				// Unknown ids borrow the To Do icon under a localized "Unknown Tag" name.
				var defaultTag = idToTagMap[CommentTag.toDoTagId]; // There always is an entry with key 1
				tag = new CommentTag(Localizer.Str("CommentTags_1", "Unknown Tag"), defaultTag.Icon, id);
				unknownTagIds[id] = tag;
				return tag;
			}

			/// <summary>
			/// Return true if comment tag has the specified ID.
			/// </summary>
			/// <param name="id"></param>
			/// <returns></returns>
			internal bool IsKnown(int id)
			{
				// Placeholders created by Get for unknown ids do not count as known.
				return idToTagMap.ContainsKey(id) || id == CommentTag.spellingTagId || id == CommentTag.conflictTagId ||
					   id == CommentTag.biblicalTermTagId;
			}

			/// <summary>
			/// Adds a comment tag since it didn't exist before, or updates a pre-existing a comment tag
			/// </summary>
			/// <param name="tag">The tag to add</param>
			internal void AddOrUpdate(CommentTag tag)
			{
				// Negative ids are reserved for the built-in tags, which are never stored in this
				// list.
				if (tag.Id < 0)
					throw new ArgumentException("Reserved tags can not be added to the list of project tags");
				if (tag.Name == null || tag.Icon == null)
					throw new InvalidOperationException("Name and Icon must be defined when adding a tag");

				// Id 0 means a new tag; it receives the next id, and the Id setter accepts this
				// because the current value is 0.
				if (tag.Id == CommentTag.notSetId)
				{
					lastId++;
					tag.Id = lastId;
					idToTagMap.Add(lastId, tag);
				}
				else
				{
					// A nonzero id can only replace an existing entry, never create one.
					if (!idToTagMap.ContainsKey(tag.Id))
						throw new ArgumentException("Updating a tag should only happen for existing tags");

					idToTagMap[tag.Id] = tag;
				}
			}

			/// <summary>
			/// Delete a comment tag from the known tags
			/// </summary>
			/// <param name="id">desired tag id to remove</param>
			internal void Remove(int id)
			{
				// Ids 1 and below are To Do, unset or reserved, so they cannot be removed.
				if (id <= 1)
					throw new ArgumentException("Can not remove a reserved tag");

				idToTagMap.Remove(id);
			}
		}
		#endregion
		#region Protected and private data storage methods
		/// <summary>
		/// Load the tags from disk, if not found or an error is encountered,
		/// create a new empty one.
		/// </summary>
		protected override void ReadFromDisk()
		{
			list = ReadFile<CommentTagList>() ?? new CommentTagList(true);
		}

		/// <inheritdoc/>
		protected override void WriteToDisk()
		{
			SaveFile(list);
		}
		#endregion
	}
}
