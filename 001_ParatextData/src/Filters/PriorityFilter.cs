using System.Collections.Generic;
using System.Linq;
using Paratext.Data.ProjectProgress;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// Provides a filter for a list of book portions that include verse references
	/// </summary>
	public sealed class PriorityFilter<T> : LocationFilter<T>
	{
		/// <summary>
		/// The selected priority ids are kept as given and define the filter; the names and ranges
		/// below are rebuilt from them by Initialize.
		/// </summary>
		private readonly List<string> tpIdList;
		/// <summary>
		/// This list is shared with the caller and with clones, and Initialize clears and refills
		/// it in place, so every holder sees the new names.
		/// </summary>
		private readonly List<string> tpNames;
		/// <summary>
		/// Empty until Initialize runs, so before that AcceptReference rejects every reference.
		/// </summary>
		private readonly List<BBBCCCRange> refRanges = new List<BBBCCCRange>();
		private readonly string description;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tpIdList">List of ids of translation priorities the user selected</param>
		/// <param name="tpNames">List of translation priority names</param>
		/// <param name="description">Description of the filter (if given)</param>
		/// <param name="refForItem">Function to find related references for a findable record</param>
		public PriorityFilter(List<string> tpIdList, List<string> tpNames, string description,
			GetReferencesHandler refForItem)
			: base(refForItem)
		{
			this.tpIdList = tpIdList;
			this.tpNames = tpNames;
			this.description = description;
		}

		public bool IsDescriptionSet => !string.IsNullOrEmpty(description);

		/// <summary>
		/// Get the list of trans priority IDs selected to check against the list of trans priorities
		/// in the project/database to see if there are any differences
		/// </summary>
		public List<string> SelectedPriorityIds => tpIdList;

		/// <summary>
		/// Gets the tooltip of the filter
		/// </summary>
		public override string Tooltip { get { return Description; } }

		/// <summary>
		/// The saved state keeps only the ids and description; names and ranges are rebuilt from
		/// the ids on load.
		/// </summary>
		public override CustomLocationFilterBase FilterState
		{
			get { return new CustomPriorityFilter(false, tpIdList, description); }
		}

		/// <summary>
		/// Returns a copy of this filter.
		/// </summary>
		public override LocationFilter<T> Clone()
		{
			// The clone shares the same id and name lists and starts with empty ranges, so it must
			// be initialized before it accepts anything.
			return new PriorityFilter<T>(tpIdList, tpNames, description, refForItem);
		}

		/// <inheritdoc />
		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			// Do nothing.  Not like the TargetScriptureDB-based filters.
		}

		/// <inheritdoc />
		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// The Priority filter doesn't have any interest in verse references.
			return false;
		}

		/// <summary>
		/// Indicates whether the filter accepts the given reference.
		/// </summary>
		public override bool AcceptReference(VerseRef reference)
		{
			// Only book and chapter are compared, so a verse number never affects acceptance.
			int refBBBCCC = reference.BBBCCC * 1000;
			return refRanges.Exists(delegate(BBBCCCRange rr) { return rr.Start <= refBBBCCC && refBBBCCC <= rr.End; });
		}

		/// <summary>
		/// Indicates whether the other filter is equal to this filter.
		/// </summary>
		protected override bool Equals(LocationFilter<T> other)
		{
			PriorityFilter<T> pf = other as PriorityFilter<T>;
			// Two filters match when their descriptions and computed ranges agree, even if their
			// ids differ.
			return pf != null && pf.Description == Description &&
				ListUtils.ListsContainSameValues(pf.refRanges, refRanges);
		}

		/// <inheritdoc />
		public override bool Accept(T item)
		{
			// An item with no references is rejected.
			return refForItem(item).Any(AcceptReference);
		}

		/// <summary>
		/// Gets a description of the filter.
		/// </summary>
		public override string Description
		{
			get
			{
				// Without a description the filter is named by its priorities joined with commas,
				// for example "Priority A, Priority B".
				return !string.IsNullOrEmpty(description) ? description : string.Join(", ", tpNames);
			}
		}

		/// <summary>
		/// Gets the filter type. Priority filters are custom filters.
		/// </summary>
		public override bool IsFactoryFilter => false;

		public override void Initialize(IEnumerable<ScrText> scrTexts)
		{
			// Ids with no matching priority in the given projects add neither a name nor a range.
			List<TranslationPriority> tpList =
				FilterSelectionAdapter<T>.GetTranslationPriorityListFromIds(scrTexts, tpIdList);
			// Sync the range and translation priority names lists.
			refRanges.Clear();
			// The names are cleared before refilling so repeated calls do not pile up duplicates.
			tpNames.Clear();
			tpNames.AddRange(tpList.Select(tp => tp.DisplayName));
			// Create verse refs for each book portion.
			foreach (BookPriority bookPortion in tpList.SelectMany(tp => tp.BookPriorities))
				refRanges.AddRange(BBBCCCRange.CreateRangesFromPortion(bookPortion));
		}
	}
}
