using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetLoc;
using Paratext.Data.Filters;
using SIL.Scripture;

namespace Paratext.Data.ProjectComments.Filters
{
	/// <summary>
	/// Adapts the note-thread filters (status, user, tag, date, text) and the location filters to the
	/// threads of a project; a custom filter keeps its status, text, user, tag and date parts as settings.
	/// </summary>
	public class ThreadFilterSelectionAdapter : FilterSelectionAdapter<CommentThread>
	{
		private const string statusKey = "status";
		private const string textKey = "text";
		private const string userKey = "user";
		private const string tagKey = "tag";
		private const string dateKey = "date";

		/// <summary>
		/// Creates an adapter over the threads of one project.
		/// </summary>
		public ThreadFilterSelectionAdapter(ScrText scrText) : base(scrText)
		{
		}

		/// <summary>
		/// True when the current location filter accepts the reference (used to link only the
		/// Scripture references that are in the filtered range).
		/// </summary>
		public bool AcceptReference(VerseRef reference)
		{
			return LocationFilter.AcceptReference(reference);
		}

		protected override string CompoundFilterAdapterKey { get { return "Notes"; } }

		/// <summary>Tooltip for the compound filters control.</summary>
		public override string CompoundFiltersTooltip { get { return "Current Notes Filter".Localize("ThreadFilterSelectionAdapter"); } }

		/// <summary>No form to define a filter: the library has no user interface.</summary>
		public override IDefineFilterForm GetDefineFilterForm(IEnumerable<CustomFilterManager<CustomCompoundFilter>> filterList, CustomCompoundFilter filterState)
		{
			return null;
		}

		/// <summary>Description of the filter that shows all threads.</summary>
		public override string AllItemsDescription { get { return "All notes".Localize("ThreadFilterSelectionAdapter"); } }

		/// <summary>Help texts of the location filters.</summary>
		public override LocationFilterHelpText HelpText { get { return new LocationFilterHelpText(); } }

		protected override FactoryLocationFilterType DefaultLocationFilter { get { return FactoryLocationFilterType.AllItems; } }

		protected override IEnumerable<CompoundFilter<CommentThread>> GetFactoryFilters()
		{
			yield return new CompoundFilter<CommentThread>(true, null, AllItemsDescription);
			yield return new CompoundFilter<CommentThread>(true, null, "Unresolved notes".Localize("ThreadFilterSelectionAdapter"),
				new StatusFilter(StatusFilter.StatusTypes.Unresolved));
			yield return new CompoundFilter<CommentThread>(true, null, "Unread notes".Localize("ThreadFilterSelectionAdapter"),
				new StatusFilter(StatusFilter.StatusTypes.Unread));
		}

		/// <summary>
		/// Settings: "status" (a StatusTypes name), "text" (the search text), "user" (action, then
		/// the user names), "tag" (icon and name of each tag), "date" (a DateTypes name, then the
		/// start and end dates), the parts separated by '|'.
		/// </summary>
		public override CompoundFilter<CommentThread> ConvertToFilter(CustomCompoundFilter filter)
		{
			var components = new List<FilterComponent<CommentThread>>();
			foreach (var setting in filter.Settings)
			{
				switch (setting.Name)
				{
					case statusKey:
						components.Add(new StatusFilter((StatusFilter.StatusTypes)Enum.Parse(typeof(StatusFilter.StatusTypes), setting.Value)));
						break;
					case textKey:
						components.Add(new FindTextFilter(setting.Value));
						break;
					case userKey:
						var parts = setting.Value.Split('|');
						components.Add(new UserFilter((UserFilter.UserActionType)Enum.Parse(typeof(UserFilter.UserActionType), parts[0]),
							parts.Skip(1).ToList()));
						break;
					case tagKey:
						var tagParts = setting.Value.Split('|');
						components.Add(new TagFilter(scrTexts, Enumerable.Range(0, tagParts.Length / 2)
							.Select(i => new CommentTag(tagParts[2 * i + 1], tagParts[2 * i])).ToList()));
						break;
					case dateKey:
						var dateParts = setting.Value.Split('|');
						components.Add(new DateFilter((DateFilter.DateTypes)Enum.Parse(typeof(DateFilter.DateTypes), dateParts[0]),
							DateTimeOffset.Parse(dateParts[1], null, DateTimeStyles.RoundtripKind),
							DateTimeOffset.Parse(dateParts[2], null, DateTimeStyles.RoundtripKind)));
						break;
				}
			}
			return new CompoundFilter<CommentThread>(false, null, filter.Description, components);
		}

		/// <summary>Keeps the status, text, user, tag and date parts of a filter (see <see cref="ConvertToFilter"/>).</summary>
		public override CustomCompoundFilter ConvertFromFilter(CompoundFilter<CommentThread> filter)
		{
			var customFilter = new CustomCompoundFilter();
			customFilter.Description = filter.Description;
			var status = filter.GetFilterComponent<StatusFilter>();
			if (status != null)
				customFilter.Settings.Add(new FilterSetting(statusKey, status.StatusType.ToString()));
			var text = filter.GetFilterComponent<FindTextFilter>();
			if (text != null)
				customFilter.Settings.Add(new FilterSetting(textKey, text.SearchText));
			var user = filter.GetFilterComponent<UserFilter>();
			if (user != null)
				customFilter.Settings.Add(new FilterSetting(userKey, string.Join("|", new[] { user.UserAction.ToString() }.Concat(user.UserNames))));
			var tag = filter.GetFilterComponent<TagFilter>();
			if (tag != null)
				customFilter.Settings.Add(new FilterSetting(tagKey, string.Join("|", tag.Tags.SelectMany(t => new[] { t.Icon, t.Name }))));
			var date = filter.GetFilterComponent<DateFilter>();
			if (date != null)
				customFilter.Settings.Add(new FilterSetting(dateKey, date.DateType + "|" + date.StartDate.ToString("o") + "|" + date.EndDate.ToString("o")));
			return customFilter;
		}

		/// <summary>
		/// Initializes the thread filters of the compound filter each time a filter is set (a tag
		/// filter reads the tags of the projects), then tells the listeners.
		/// </summary>
		public override void OnFilterChanged()
		{
			foreach (ThreadFilter threadFilter in CompoundFilter.ActiveFilters.OfType<ThreadFilter>())
				threadFilter.Initialize();
			base.OnFilterChanged();
		}

		protected override HexId GetScrTextIdForItem(CommentThread item)
		{
			return item.ScrText.Guid;
		}

		protected override IEnumerable<VerseRef> GetRefForItem(CommentThread item)
		{
			return item.AllReferencedVerses(false);
		}
	}
}
