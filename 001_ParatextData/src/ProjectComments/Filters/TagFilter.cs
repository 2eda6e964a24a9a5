using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;
using NetLoc;

namespace Paratext.Data.ProjectComments.Filters
{
	/// <summary>
	/// Handles a filter based on tag icons.
	/// </summary>
	public class TagFilter : ThreadFilter
	{
		private readonly List<ScrText> scrTexts;
		private readonly List<CommentTag> tags;

		public TagFilter(List<ScrText> scrTexts, params CommentTag[] tags)
			: this(scrTexts, tags.ToList())
		{ }

		/// <summary>
		/// Per project name, the ids of that project's tags whose name and icon match a filter tag;
		/// filled by Initialize.
		/// </summary>
		private readonly Dictionary<string, List<int>> tagsToAccept = new Dictionary<string, List<int>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TagFilter"/> class based on the specified tags. 
		/// </summary>
		public TagFilter(List<ScrText> scrTexts, List<CommentTag> tags)
		{
			this.scrTexts = scrTexts;
			this.tags = tags;
		}

		public override void Initialize()
		{
			tagsToAccept.Clear();
			foreach (var st in scrTexts)
			{
				CommentTags ct = CommentTags.Get(st);
				// Add throws if two texts share a name. Tags match on name and icon ignoring case,
				// so ids may differ between projects.
				tagsToAccept.Add(st.Name, ct.GetAllTags(true, true, true).Where(scrTag => tags.Exists(t => t.Name.Equals(scrTag.Name, StringComparison.OrdinalIgnoreCase) && t.Icon.Equals(scrTag.Icon, StringComparison.OrdinalIgnoreCase))).Select(tag => tag.Id).ToList());
			}
		}

		public override FilterComponent<CommentThread> Clone()
		{
			return new TagFilter(scrTexts, tags);
		}

		public IEnumerable<CommentTag> Tags
		{
			get { return tags; }
		}

		public override int Priority { get { return 30; } }

		/// <summary>
		/// Determines whether the specified item should be accepted into consideration by the given filter.
		/// </summary>
		/// <param name="item"> The item to test for accepting. </param>
		/// <returns> True if the comment should be testable by this filter; otherwise false. </returns>
		public override bool Accept(CommentThread item)
		{
			List<int> scrTags;
			tagsToAccept.TryGetValue(item.ScrTextName, out scrTags);
			// Until Initialize runs, or for a project without matching tags, every thread is
			// rejected.
			if (scrTags == null || scrTags.Count == 0)
				return false;

			if (item.Type == NoteType.Conflict)
				return scrTags.Contains(CommentTag.conflictTagId);
			return item.TagIds.Any(tag => scrTags.Contains(tag));
		}

		public override string Description
		{
			get
			{
				// The plural format is used only when more than one tag is given.
				return string.Format(tags.Count > 1 ? Localizer.Str("Tags {0}") : Localizer.Str("Tag {0}"), string.Join(", ", tags.Select(tag => tag.Name)));
			}
		}

		protected override bool Equals(FilterComponent<CommentThread> other)
		{
			TagFilter otherFilter = other as TagFilter;
			return otherFilter != null && scrTexts.Count == otherFilter.scrTexts.Count &&
				scrTexts.TrueForAll(scr => otherFilter.scrTexts.Contains(scr)) &&
				tags.Count == otherFilter.tags.Count &&
				tags.TrueForAll(t => otherFilter.tags.Exists(ot => ot.Name == t.Name && ot.Icon == t.Icon));
		}
	}
}
