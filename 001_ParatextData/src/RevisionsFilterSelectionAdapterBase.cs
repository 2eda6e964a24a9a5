/*
 * Adapts the generic filter-selection machinery to the version history of one project, where each
 * item is a RevisionChangeInfo. ConvertToFilter and ConvertFromFilter translate between live
 * compound filters and saved CustomCompoundFilter settings, packing multi-value settings into one
 * string joined by a separator character. Every compound filter built here begins with a
 * RelevantRevisionsFilter. Factory filters offer "changed by me", all versions and, for shared
 * projects, one entry per contributing user. Revisions cannot be placed by verse reference, so
 * inclusion is decided only through Accept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetLoc;
using Paratext.Data.Filters;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Filters;
using Paratext.Data.Users;
using SIL.Scripture;

namespace Paratext.Data
{
	public class RevisionsFilterSelectionAdapterBase : FilterSelectionAdapter<RevisionChangeInfo>
	{
		public const string fileChangeFilterKey = "fileChanges";
		public const string searchTextFilterKey = "searchText";
		public const string dateFilterKey = "date";
		public const string usersFilterKey = "users";
		private const char listSeparator = '\xFFFC'; // Unicode object replacement character, highly unlikely to appear in either dates or text

		/// <summary>
		/// Cached once from the project so GetScrTextIdForItem can return it for every item, since
		/// all revisions come from this one project.
		/// </summary>
		private readonly HexId scrTextId;

		// Every time we load a new project, we should fetch a new list of revisions.  But if we have both an
		// overview dialog and a details dialog open at the same, they should fetch the same revision list, so they
		// pass it down to here.
		protected HgRevisionCollection allRevisions;

		public RevisionsFilterSelectionAdapterBase(ScrText scrText) : base(scrText)
		{
			scrTextId = scrText.Guid;
			// Starting from the AllItems factory filter gives FilterText and Accept a filter to
			// read before the user picks one.
			CompoundFilter = GetFactoryFilter(RevisionsFactoryFilterType.AllItems);
		}

		public string FilterText
		{
			get
			{
				var filter = CompoundFilter.GetFilterComponent<TextFilter>();
				return filter == null ? "" : filter.SearchText;
			}
			// Null or empty text passes null to UpdateFilter instead of a TextFilter with an empty
			// search.
			set => UpdateFilter(string.IsNullOrEmpty(value) ? null : new TextFilter(value));
		}

		/// <summary>
		/// Write-only and rejects null, so once assigned, allRevisions is never null.
		/// </summary>
		public HgRevisionCollection AllRevisions
		{
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				allRevisions = value;
			}
		}

		protected override string CompoundFilterAdapterKey => "Versions";

		public override bool AllowPriorityFilters => false;

		public override string CompoundFiltersTooltip => Localizer.Str("RevisionsFilterSelectionAdapterBase_1", "Versions Filter");

		public override string AllItemsDescription => Localizer.Str("RevisionsFilterSelectionAdapterBase_2", "All versions");

		protected override FactoryLocationFilterType DefaultLocationFilter => FactoryLocationFilterType.AllItems;

		public override LocationFilterHelpText HelpText => new LocationFilterHelpText();

		protected override IEnumerable<VerseRef> GetRefForItem(RevisionChangeInfo item)
		{
			throw new NotImplementedException("Revisions must be prefiltered and can not be tested for inclusion in the filter normally");
		}

		protected override HexId GetScrTextIdForItem(RevisionChangeInfo item)
		{
			return scrTextId;
		}

		public override CompoundFilter<RevisionChangeInfo> ConvertToFilter(CustomCompoundFilter filter)
		{
			// RelevantRevisionsFilter is always added first, so saved settings with no entries
			// yield the same components as the AllItems factory filter; setting names not matched
			// by the switch are ignored.
			var customFilters = new List<FilterComponent<RevisionChangeInfo>> { new RelevantRevisionsFilter() };

			foreach (FilterSetting setting in filter.Settings)
			{
				switch (setting.Name)
				{
					case searchTextFilterKey:
						customFilters.Add(new TextFilter(setting.Value));
						break;
					case usersFilterKey:
						customFilters.Add(new UsersFilter(GetUsersFromSetting(setting)));
						break;
					case fileChangeFilterKey:
						customFilters.Add(new FileChangesFilter(GetFileChangesFromSetting(setting)));
						break;
					case dateFilterKey:
						customFilters.Add(GetDatesFromSetting(setting));
						break;
				}
			}

			// False marks this as a user filter rather than a factory one.
			return new CompoundFilter<RevisionChangeInfo>(false, null, filter.Description, customFilters);
		}

		public override CustomCompoundFilter ConvertFromFilter(CompoundFilter<RevisionChangeInfo> filter)
		{
			var customFilter = new CustomCompoundFilter();
			customFilter.Description = filter.Description;

			// Only the four known component types are saved; RelevantRevisionsFilter is never
			// written because ConvertToFilter always adds it back.
			foreach (FilterComponent<RevisionChangeInfo> component in filter.ActiveFilters)
			{
				if (component is TextFilter)
					customFilter.Settings.Add(new FilterSetting(searchTextFilterKey, ((TextFilter)component).SearchText));
				else if (component is FileChangesFilter)
					customFilter.Settings.Add(CreateFileChangesSetting(((FileChangesFilter)component).Changes));
				else if (component is UsersFilter)
					customFilter.Settings.Add(CreateUsersSetting(((UsersFilter)component).Users));
				else if (component is DateFilter)
					customFilter.Settings.Add(CreateDateSetting(((DateFilter)component).DateStart, ((DateFilter)component).DateEnd));
			}
			return customFilter;
		}

		/// <summary>
		/// Order matters for display: the two defined filters come first, then a null divider and
		/// per-user filters only when the project is shared.
		/// </summary>
		protected override IEnumerable<CompoundFilter<RevisionChangeInfo>> GetFactoryFilters()
		{
			// Defined filters
			yield return GetFactoryFilter(RevisionsFactoryFilterType.ChangedByMe);
			yield return GetFactoryFilter(RevisionsFactoryFilterType.AllItems);

			// Personalized filters
			if (scrTexts[0].IsProjectShared)
			{
				yield return null; // Divider
				// Users with role None or Observer are skipped, and the rest are sorted by name,
				// each filter showing that name as its description.
				foreach (var permission in scrTexts[0].Permissions.Users
									.Where(pu => pu.Role != UserRoles.None && pu.Role != UserRoles.Observer)
									.OrderBy(pu => pu.UserName))
				{
					yield return new CompoundFilter<RevisionChangeInfo>(
						isFactoryFilter: true,
						icon: null,
						description: permission.UserName,
						filters: new FilterComponent<RevisionChangeInfo>[]
						{
							new RelevantRevisionsFilter(),
							new UsersFilter(new[] { permission.UserName })
						});
				}
			}
		}

		public override IDefineFilterForm GetDefineFilterForm(IEnumerable<CustomFilterManager<CustomCompoundFilter>> filterList,
			CustomCompoundFilter filterState)
		{
			return null;
		}

		public override bool AllowAssignedToMeFilter => false;

		public override bool Accept(RevisionChangeInfo item)
		{
			return CompoundFilter.Accept(item);
		}

		public void Initialize()
		{
			InitializeFilters();
		}

		public static IEnumerable<string> GetUsersFromSetting(FilterSetting setting)
		{
			// For example, "a", separator, "b" splits into "a" and "b"; an empty value gives a
			// single empty name.
			return setting.Value.Split(listSeparator);
		}

		public static IEnumerable<ProjectFileType> GetFileChangesFromSetting(FilterSetting setting)
		{
			// Each part is parsed by enum name, matching the ToString names
			// CreateFileChangesSetting writes.
			return setting.Value.Split(listSeparator).Select(PtxUtils.EnumUtils.ParseString<ProjectFileType>);
		}

		public static DateFilter GetDatesFromSetting(FilterSetting setting)
		{
			// Expects exactly the start and end written by CreateDateSetting; a value with fewer
			// than two parts makes dates[1] throw.
			var dates = setting.Value.Split(listSeparator);
			return new DateFilter(
				DateTimeOffset.Parse(dates[0], null, DateTimeStyles.RoundtripKind),
				DateTimeOffset.Parse(dates[1], null, DateTimeStyles.RoundtripKind)
			);
		}

		public static FilterSetting CreateUsersSetting(IEnumerable<string> users)
		{
			return new FilterSetting(usersFilterKey, string.Join(listSeparator.ToString(), users));
		}

		public static FilterSetting CreateFileChangesSetting(IEnumerable<ProjectFileType> changes)
		{
			var value = string.Join(listSeparator.ToString(), changes.Select(ci => ci.ToString()));
			return new FilterSetting(fileChangeFilterKey, value);
		}

		public static FilterSetting CreateDateSetting(DateTimeOffset startDate, DateTimeOffset endDate)
		{
			// The round-trip "o" format keeps the offset and fractional seconds, so parsing with
			// RoundtripKind restores the same instants.
			return new FilterSetting(dateFilterKey, startDate.ToString("o") + listSeparator + endDate.ToString("o"));
		}

		/// <summary>
		/// Builds a fresh filter on each call; the ChangedByMe filter matches on the current user
		/// name of the first project.
		/// </summary>
		private CompoundFilter<RevisionChangeInfo> GetFactoryFilter(RevisionsFactoryFilterType type)
		{
			switch (type)
			{
			case RevisionsFactoryFilterType.AllItems:
				return new CompoundFilter<RevisionChangeInfo>(
					isFactoryFilter: true,
					icon: null,
					description: "",
					filters: new FilterComponent<RevisionChangeInfo>[] { new RelevantRevisionsFilter() }
				);
			case RevisionsFactoryFilterType.ChangedByMe:
				return new CompoundFilter<RevisionChangeInfo>(
					isFactoryFilter: true,
					icon: null,
					description: Localizer.Str("RevisionsFilterSelectionAdapterBase_3", "Changed by me"),
					filters: new FilterComponent<RevisionChangeInfo>[] {
						new RelevantRevisionsFilter(),
						new UsersFilter(new[] { scrTexts[0].User.Name })
					}
				);
			// Any other type yields null, which callers receive as a missing filter.
			default:
				return null;
			}
		}

	}
}
