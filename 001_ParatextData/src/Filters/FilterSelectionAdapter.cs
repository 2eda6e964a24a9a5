using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PtxUtils;
using PtxUtils.Progress;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// This class adapts a filter selection collection from any external source to our filter objects.
	/// </summary>
	public abstract class FilterSelectionAdapter<T> : IDisposable
	{
		#region Constants
		/// <summary>
		/// This location filter will be used to save the location filter portion of the CustomCompoundFilter to ProjectSettings.
		/// Starting from Paratext 7.3, the CustomCompoundFilters in projects no longer contain the LocationFilter portion. 
		/// </summary>
		public const string locationFilterAdapterKey = "Location";
		#endregion Factory Location Filter Types

		#region Private members
		public readonly List<CustomFilterManager<CustomCompoundFilter>> compoundFilterManagers = new List<CustomFilterManager<CustomCompoundFilter>>();
		public readonly List<CustomFilterManager<CustomLocationFilterBase>> locationFilterManagers = new List<CustomFilterManager<CustomLocationFilterBase>>();
		private readonly List<LocationFilter<T>> locationFilters = new List<LocationFilter<T>>();
		/// <summary>Contains new location filters not yet saved to the project config file.</summary>
		public readonly List<CustomLocationFilterBase> unsavedLocationFilters = new List<CustomLocationFilterBase>();
		private readonly List<CompoundFilter<T>> compoundFilters = new List<CompoundFilter<T>>();
		/// <summary>Contains new compound filters not yet saved to the project config file.</summary>
		public readonly List<CustomCompoundFilter> unsavedCompoundFilters = new List<CustomCompoundFilter>();
		private const int maxDescriptionLen = 50;
		#endregion

		#region Protected methods and properties needing implementation
		/// <summary>
		/// The single-project form wraps the ScrText in a one-element list. The first ScrText in
		/// the list supplies versification, available books and validity checks for the whole
		/// adapter.
		/// </summary>
		protected FilterSelectionAdapter(ScrText scrText) : this (new List<ScrText>(new[] { scrText }))
		{
		}

		protected FilterSelectionAdapter(List<ScrText> scrTexts)
		{
			// The checks below guarantee that scrTexts[0] and scrTexts.First() are always usable
			// in the rest of the class.
			if (scrTexts == null)
				throw new ArgumentNullException("scrTexts");
			if (scrTexts.Count == 0)
				throw new ArgumentException("Must have at least one ScrText");
			if (scrTexts.Any(s => s == null))
				throw new ArgumentException("All provided ScrText instances must not be null");

			this.scrTexts = scrTexts;

			// Both stacks must exist before CompoundFilter and CurrentLocationFilter are assigned
			// below, because the setters check FilterBackStack.
			FilterBackStack = new Stack<FilterSettings<T>>();
			FilterForwardStack = new Stack<FilterSettings<T>>();

			foreach (var scrText in scrTexts)
			{
				var filterManager = CustomFilterManager<CustomLocationFilterBase>.Get(scrText, locationFilterAdapterKey);
				filterManager.AvailableFiltersChanged += locationFilterManager_AvailableFiltersChanged;
				locationFilterManagers.Add(filterManager);
			}

			// When custom compound filters are off, compoundFilterManagers stays empty, so
			// ReloadCompoundFilters lists only factory filters.
			if (AllowCustomCompoundFilters)
			{
				foreach (var scrText in scrTexts)
				{
					var filterManager = CustomFilterManager<CustomCompoundFilter>.Get(scrText, CompoundFilterAdapterKey);
					filterManager.AvailableFiltersChanged += compoundFilterManager_AvailableFiltersChanged;
					compoundFilterManagers.Add(filterManager);
				}
			}

			// These defaults must be set before ReloadCompoundFilters and ReloadLocationFilters,
			// and the compound filter must be non-null before any later SetLocationFilter call
			// pushes history.
			CurrentLocationFilter = new AllBooksFilter<T>();
			// Assigned through SetCompoundFilter, so listeners get FilterChanged. Because
			// FilterBackStack is set already but CompoundFilter is still null, nothing is pushed
			// onto history.
			CompoundFilter = new CompoundFilter<T>(isFactoryFilter: true, icon: null, description: "");

			// Location filters must be loaded before FactoryLocationFilter is assigned below,
			// because that setter only searches the loaded locationFilters list.
			ReloadCompoundFilters();
			ReloadLocationFilters();

			var defaultLocFilterType = DefaultLocationFilter;
			// AllItems is skipped because CurrentLocationFilter is already AllBooksFilter, which
			// avoids an extra history entry and change notification.
			if (defaultLocFilterType != FactoryLocationFilterType.AllItems)
				FactoryLocationFilter = defaultLocFilterType;

			// Registered with the write lock manager for all projects; ChangeListener reacts only
			// when a TranslationPriorities.xml of one of these projects is written. Dispose does
			// not remove this listener, only the filter manager event handlers.
			WriteLockManager.Default.AddChangeListener(new ChangeListenerDelegate(ChangeListener), true,
				WriteScope.AllProjects(), WriteLockManager.ListenerScopeTypes.Overlaps);
		}

		/// <summary>
		/// Unsubscribes from the filter managers so they no longer hold a reference to this
		/// adapter. Derived classes that override this should call the base method.
		/// </summary>
		public virtual void Dispose()
		{
			foreach (CustomFilterManager<CustomCompoundFilter> fm in compoundFilterManagers)
				fm.AvailableFiltersChanged -= compoundFilterManager_AvailableFiltersChanged;

			foreach (CustomFilterManager<CustomLocationFilterBase> fm in locationFilterManagers)
				fm.AvailableFiltersChanged -= locationFilterManager_AvailableFiltersChanged;
		}

		/// <summary>The key used to store custom compound filters.</summary>
		protected abstract string CompoundFilterAdapterKey { get; }
		/// <summary>Tooltip for Compound Filters control.</summary>
		public abstract string CompoundFiltersTooltip { get; }
		public abstract IDefineFilterForm GetDefineFilterForm(IEnumerable<CustomFilterManager<CustomCompoundFilter>> filterList, CustomCompoundFilter filterState);
		/// <summary>Return a description appropriate for filters that show all items(e.g. "All Notes", "All Questions", or "All Comments")</summary>
		public abstract string AllItemsDescription { get; }
		/// <summary>Return all filters that don't involve custom filters</summary>
		protected abstract IEnumerable<CompoundFilter<T>> GetFactoryFilters();
		/// <summary>Convert a custom filter to a normal filter.</summary>
		public abstract CompoundFilter<T> ConvertToFilter(CustomCompoundFilter filter);
		/// <summary>Convert a normal filter to a custom filter.</summary>
		public abstract CustomCompoundFilter ConvertFromFilter(CompoundFilter<T> filter);

		/// <summary>Gets the id of the ScrText an item comes from.</summary>
		protected abstract HexId GetScrTextIdForItem(T item);

		protected IEnumerable<CompoundFilter<T>> AllCompoundFilters
		{
			get { return compoundFilters; }
		}
		#endregion

		#region FilterChanged Event
		/// <summary>Fires when any filter changes.</summary>
		public event Action FilterChanged;
		#endregion

		#region Properties
		/// <summary>Gets or sets the current compound filter.</summary>
		public CompoundFilter<T> CurrentCompoundFilter { get; set; }

		/// <summary>Gets or sets the compound filter.</summary>
		protected CompoundFilter<T> CompoundFilter
		{
			get { return CurrentCompoundFilter; }
			set { SetCompoundFilter(value); }
		}

		/// <summary>Gets or sets the location filter.</summary>
		protected internal LocationFilter<T> LocationFilter
		{
			get { return CurrentLocationFilter; }
			set { SetLocationFilter(value); }
		}
		/// <summary>Gets or sets the location portion of the filter.</summary>
		public LocationFilter<T> CurrentLocationFilter { get; set; }

		/// <summary>
		/// Gets/sets the current FactoryLocationFilter.
		/// </summary>
		public FactoryLocationFilterType FactoryLocationFilter
		{
			// Returns Unknown when there is no location filter, which no factory filter carries.
			get { return LocationFilter?.FactoryFilterType ?? FactoryLocationFilterType.Unknown; }
			set
			{
				// When no loaded filter has the requested type, the assignment silently does
				// nothing. For example, AssignedToMe is absent when AllowAssignedToMeFilter is
				// false.
				var locationFilter = locationFilters.FirstOrDefault(lf => lf.FactoryFilterType == value);

				if (locationFilter != null)
					LocationFilter = locationFilter;
			}
		}

		/// <summary>
		/// Gets the books available for filtering.
		/// </summary>
		public virtual BookSet AvailableBooks
		{
			get { return scrTexts[0].Settings.BooksPresentSet; }
		}

		/// <summary>
		/// Gets or sets the saveable state of the location portion of the filter.
		/// </summary>
		public CustomLocationFilterBase LocationFilterState
		{
			get
			{
				// If we don't have a location filter, we are showing all items.
				if (CurrentLocationFilter == null)
					return new FactoryLocationFilter(FactoryLocationFilterType.AllItems);

				if (CurrentLocationFilter.IsFactoryFilter)
					return new FactoryLocationFilter(CurrentLocationFilter.FactoryFilterType);

				return CurrentLocationFilter.FilterState;
			}
			set
			{
				// If there are no valid scrTexts, we can't use any filter
				var newFilter = value;
				// A filter is accepted when it is valid for at least one of the ScrTexts. Null or
				// invalid states are ignored, and the current filter is kept.
				if (newFilter == null || !scrTexts.Any(scr => newFilter.IsValid(scr)))
					return;

				var factoryFilter = newFilter as FactoryLocationFilter;
				if (factoryFilter != null)
					FactoryLocationFilter = factoryFilter.FilterType;
				else
				{
					// If this is a new filter, we have to save it so we know about it
					if (!locationFilterManagers.SelectMany(fm => fm.Filters).Any(f => f.Equals(newFilter)))
					{
						// A state not known to any filter manager is cleared of its description
						// and kept in unsavedLocationFilters. It appears only after the next
						// ReloadLocationFilters.
						newFilter.Description = "";
						unsavedLocationFilters.Add(newFilter);
					}
					LocationFilter = ConvertToLocationFilter(newFilter);
				}
			}
		}
		/// <summary>
		/// Gets or sets a property containing the current verse ref that is passed in through Update when the verse ref changes.
		/// </summary>
		public VerseRef CurrentVerseRef { get; private set; }
		/// <summary>
		/// Gets all available location filters.
		/// </summary>
		protected IEnumerable<LocationFilter<T>> AllLocationFilters { get { return locationFilters.Where(f => AllowPriorityFilters || !(f is PriorityFilter<T>)); } }

		/// <summary>A list of scrTexts used to instantiate this filterSelectionAdapter</summary>
		public readonly List<ScrText> scrTexts;

		/// <summary>
		/// Sets the compound filter from a custom compound filter.
		/// </summary>
		public CustomCompoundFilter CustomCompoundFilter { set { CompoundFilter = ConvertToFilter(value); } }

		/// <summary>
		/// This compound filter will be used to save the the compound portion of the CustomCompoundFilter to ProjectSettings.
		/// Before 7.3, the CustomCompoundFilters in projects were stored with the LocationFilter portion too.  We no longer
		/// save that in the project, but we need to be able to detect states living in projects and convert them properly.
		/// </summary>
		public CustomCompoundFilter CompoundFilterState
		{
			get
			{
				// See if we are in a factory filter
				if (CompoundFilter.IsFactoryFilter)
				{
					var saveState = new CustomCompoundFilter();
					// A factory filter is saved as its position in compoundFilters, so the saved
					// value is only meaningful while GetFactoryFilters keeps the same order. If
					// the filter is no longer listed, the index is -1.
					int index = compoundFilters.IndexOf(CompoundFilter);
					saveState.Settings.Add(new FilterSetting("factory", index.ToString()));
					return saveState;
				}
				return ConvertFromFilter(CompoundFilter);
			}
			set
			{
				var newFilter = value;
				if (newFilter == null)
					return;

				// See if this is a factory setting
				if (newFilter.Settings.Count == 1 && newFilter.Settings[0].Name == "factory")
				{
					// Parse the index and use the matching factory filter
					int i;
					// If parsing fails, i is 0, so a corrupt "factory" value selects the first
					// compound filter.
					int.TryParse(newFilter.Settings[0].Value, out i);

					// An out-of-range index, such as -1 or a list that has shrunk, leaves the
					// current compound filter unchanged.
					if (i >= 0 && i < compoundFilters.Count)
						CompoundFilter = compoundFilters[i];
				}
				else
				{
					// If this is a new filter, we have to save it so we know about it
					if (!compoundFilterManagers.SelectMany(fm => fm.Filters).Any(f => f.Equals(newFilter)))
					{
						newFilter.Description = "";
						unsavedCompoundFilters.Add(newFilter);
						// The reload is deferred to the UI thread, so the unsaved filter appears
						// in the list only after this setter returns.
						ProgressUtils.InvokeLaterOnUIThread(ReloadCompoundFilters);
					}
					CompoundFilter = ConvertToFilter(newFilter);
				}
			}
		}
		#endregion
		#region Public methods
		/// <summary>
		/// Clears all filters to the default values (All locations, All items).
		/// </summary>
		public void ClearAllFilters()
		{
			// The location filter is set directly, skipping SetLocationFilter. No history entry is
			// pushed and no event is raised for the location change; only the compound assignment
			// below notifies listeners.
			CurrentLocationFilter = new AllBooksFilter<T>();
			CompoundFilter = new CompoundFilter<T>(isFactoryFilter: true, icon: null, description: "");
		}

		/// <summary>
		/// Accepts the item using the currently selected filters.
		/// </summary>
		/// <param name="item">The item to test</param>
		/// <returns><c>true</c> if the item is in both the current location and the current compound filter; otherwise <c>false</c>.</returns>
		public virtual bool Accept(T item)
		{
			// A null filter on either side makes every item rejected, not accepted.
			return CompoundFilter?.Accept(item) == true && CurrentLocationFilter?.Accept(item) == true;
		}

		/// <summary>
		/// Updates the filter, possibly due to a new reference passed in along with the current text selection, or clobbered texts.
		/// </summary>
		/// <param name="vref">VerseRef refers to the verse on which to base the current filter. (If it corresponds to a range,
		/// we'll use the start.)
		/// Also, if the verseref argument contains a different versification from what is used here,
		/// we convert it to use this locationFilterAdapter's current versification.</param>
		/// <param name="projectTextChanged">True if the project itself has changed on disk.</param>
		public void Update(VerseRef vref, bool projectTextChanged)
		{
			// The caller's VerseRef is cloned so that the versification change does not alter the
			// caller's copy.
			vref = vref.Clone();
			vref.ChangeVersification(scrTexts.First().Settings.Versification);

			// Find out if anything will change in our current filter as a result of updating the state.
			// If we don't do this, changes in the State will have no effect until the user clicks the button.
			bool updateNeeded = CurrentLocationFilter.RefChangesFilteredItems(vref, projectTextChanged);

			// This does nothing if the filter ignores the reference, e.g., Questions and Comments generally speaking.
			CurrentLocationFilter.Update(vref, projectTextChanged);

			// The value is cloned again so the stored reference stays independent of whatever the
			// filter kept during Update.
			CurrentVerseRef = vref.Clone();

			if (updateNeeded)
				OnFilterChanged();
		}

		/// <summary>
		/// Updates the location filter to a verse range filter.  Instantiate a new object
		/// and set it as the current LocationFilter.
		/// </summary>
		/// <param name="startRef">Start of our location range.</param>
		/// <param name="endRef">End of our location range.</param>
		public void UpdateVerseRangeFilter(VerseRef startRef, VerseRef endRef)
		{
			// Only the BBBCCCVVV integers are kept, so the versification of the two references is
			// not recorded.
			LocationFilter = new VerseRangeFilter<T>(startRef.BBBCCCVVV, endRef.BBBCCCVVV, "", GetRefForItem);
		}

		/// <summary>
		/// Updates the location filter using a priority filter.  Instantiates a new object and sets to be
		/// the current LocationFilter.
		/// </summary>
		public void UpdatePriorityFilter(List<string> tpIdList)
		{
			// Get priority nodes so we can specify the name and description
			var priorities = GetTranslationPriorityListFromIds(scrTexts, tpIdList);

			// Display names come from every ScrText. A priority defined in two projects therefore
			// yields two names, and unknown ids yield none.
			LocationFilter = new PriorityFilter<T>(tpIdList, priorities.Select(tp => tp.DisplayName).ToList(), "", GetRefForItem);
		}

		/// <summary>
		/// Updates the location filter using a portion of a book. A chapter range becomes a verse range filter.
		/// </summary>
		public void UpdateBookPortionFilter(Paratext.Data.ProjectProgress.BookPriority bookPortion, ScrVers versification)
		{
			int firstChapter, lastChapter;
			if (bookPortion.IsChapterRange(out firstChapter, out lastChapter))
			{
				// Verse 0 at the start includes chapter introduction material. The end verse is
				// set to the last verse of lastChapter in the given versification, so the whole
				// chapter range is covered.
				var startRef = new VerseRef(bookPortion.BookNum, firstChapter, 0, versification);
				var endRef = new VerseRef(bookPortion.BookNum, lastChapter, 0, versification);
				endRef.VerseNum = endRef.LastVerse;
				UpdateVerseRangeFilter(startRef, endRef);
				return;
			}

			LocationFilter = new BookPortionFilter<T>(bookPortion, GetRefForItem);
		}

		public void UpdateBookFilter(BookSet books)
		{
			LocationFilter = new BookFilter<T>(books, null, GetRefForItem);
		}

		/// <summary>
		/// Describes the type of settings used to select a location, given the current locationFilterAdapter.
		/// </summary>
		public abstract LocationFilterHelpText HelpText { get; }

		/// <summary>
		/// Sets the location filter
		/// </summary>
		/// <param name="value">The new filter to use</param>
		public void SetLocationFilter(LocationFilter<T> value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// Setting an equal filter neither records history nor raises FilterChanged.
			if (Equals(CurrentLocationFilter, value))
				return;

			// The previous compound and location pair is pushed before the change, and any new
			// change discards the redo stack.
			if (FilterBackStack != null && CompoundFilter != null)
			{
				FilterBackStack.Push(new FilterSettings<T>(CompoundFilter, CurrentLocationFilter));
				FilterForwardStack.Clear();
			}

			CurrentLocationFilter = value;

			// A newly chosen filter is synced to the last verse seen via Update; before any
			// Update, CurrentVerseRef is default and is skipped.
			if (!CurrentVerseRef.IsDefault)
				CurrentLocationFilter.Update(CurrentVerseRef, false);

			OnFilterChanged();
		}

		/// <summary>Sets the compound filter.</summary>
		/// <param name="newCompoundFilter">The new compound filter to use</param>
		/// <param name="addCurrentFilterToStack"></param>
		public void SetCompoundFilter(CompoundFilter<T> newCompoundFilter, bool addCurrentFilterToStack = true)
		{
			if (newCompoundFilter == null)
				throw new ArgumentNullException("newCompoundFilter");

			if (Equals(CompoundFilter, newCompoundFilter))
				return;

			// Callers that restore from history pass false so that the restore itself is not
			// pushed again.
			if (addCurrentFilterToStack && FilterBackStack != null && CompoundFilter != null)
			{
				FilterBackStack.Push(new FilterSettings<T>(CompoundFilter, CurrentLocationFilter));
				FilterForwardStack.Clear();
			}
			CurrentCompoundFilter = newCompoundFilter;
			OnFilterChanged();
		}

		/// <summary>
		/// Analyze all the available filters and compare them to the one we're currently using
		/// to find which one matches, and use it to update the list of choices.
		/// </summary>
		/// <param name="newFilter">The new filter setting, which could be null</param>
		protected void UpdateFilter<FT>(FT newFilter) where FT : FilterComponent<T>
		{
			// Remove the filter of the requested type
			var components = CompoundFilter.ActiveFilters.Where(fil => !(fil is FT)).ToList();

			// Add in the new filter
			if (newFilter != null)
				components.Add(newFilter);

			// Rebuilding with global set to false marks the result as a custom combination, even
			// when it started from a factory filter.
			CompoundFilter = new CompoundFilter<T>(false, CompoundFilter.Icon, "", components);
		}

		/// <summary>
		/// This gets the list of FactoryLocationFilters for the specific filter.
		/// </summary>
		/// <returns></returns>
		protected virtual IEnumerable<LocationFilter<T>> GetFactoryLocationFilters()
		{
			// The order here sets the order of the Standard section. AllBooksFilter is always
			// last.
			yield return new CurrentVerseFilter<T>(GetRefForItem);
			yield return new CurrentSectionFilter<T>(scrTexts, GetRefForItem, GetScrTextIdForItem);
			yield return new CurrentChapterFilter<T>(GetRefForItem);
			yield return new CurrentBookFilter<T>(GetRefForItem);
			if (AllowAssignedToMeFilter)
			{
				yield return new AssignedToMeFilter<T>(scrTexts, GetRefForItem, GetScrTextIdForItem);
			}
			yield return new AllBooksFilter<T>();
		}

		/// <summary>
		/// Setting CustomLocationFilter directly won't work for custom filters. We still need the LocationFilter entities
		/// (whether or not they are currently active) so the user has some choice.
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		public LocationFilter<T> ConvertToLocationFilter(CustomLocationFilterBase filter)
		{
			var stateData = filter as FactoryLocationFilter;
			if (stateData != null)
			{
				// Factory states other than AllItems cannot be converted here. Callers such as
				// LocationFilterState route them through FactoryLocationFilter instead.
				if (stateData.FilterType == FactoryLocationFilterType.AllItems)
					return new AllBooksFilter<T>();

				throw new ArgumentException("Unexpected filter type: " + stateData.FilterType);
			}

			var bookFilterData = filter as CustomBookFilter;
			if (bookFilterData != null)
			{
				return new BookFilter<T>(bookFilterData.Books, bookFilterData.Description, GetRefForItem);
			}

			var verseRangeFilterData = filter as CustomVerseRangeFilter;
			if (verseRangeFilterData != null)
			{
				return new VerseRangeFilter<T>(verseRangeFilterData.StartRefBBBCCCVVV, verseRangeFilterData.EndRefBBBCCCVVV, verseRangeFilterData.Description, GetRefForItem);
			}

			var priorityFilterData = filter as CustomPriorityFilter;
			if (priorityFilterData != null)
			{
				var tpList = GetTranslationPriorityListFromIds(scrTexts, priorityFilterData.TranslationPriorities);
				return new PriorityFilter<T>(priorityFilterData.TranslationPriorities,
					tpList.Select(tp => tp.DisplayName).ToList(), priorityFilterData.Description, GetRefForItem);
			}

			// Unrecognised state types give null, and AddLocationFilter skips null.
			return null;
		}

		/// <summary>
		/// Describes the filter
		/// </summary>
		/// <param name="isForToolTip">If true, uses full descriptions rather than trimmed, leaves all results on one line, 
		/// and when displaying multiple items, puts them on separate lines.  If false, uses possibly
		/// truncated descriptions and separates descriptions using commas.</param>
		/// <param name="mainFilter">The compound portion of the filter</param>
		/// <param name="locationFilter">The location portion of the filter</param>
		/// <param name="scrTextName">ScrText name (could be null)</param>
		/// <returns></returns>
		public string GetFilterDescription(bool isForToolTip, CompoundFilter<T> mainFilter, LocationFilter<T> locationFilter, string scrTextName = null)
		{
			var sb = new StringBuilder();
			if (locationFilter != null)
			{
				sb.Append(isForToolTip ? locationFilter.Tooltip : locationFilter.Description);
			}

			// The separator is added only when a location description was written. For example,
			// "Genesis" and "Unresolved" give "Genesis; Unresolved", or the two on separate lines
			// in a tooltip.
			if (sb.Length > 0)
			{
				if (isForToolTip)
					sb.AppendLine();
				else
					sb.Append("; ");
			}

			sb.Append(mainFilter.Description);

			// When both parts are empty, the adapter's all-items text is used.
			if (sb.Length == 0)
				sb.Append(AllItemsDescription);

			if (scrTextName != null)
				sb.Append(" (" + scrTextName + ")");

			return sb.ToString();
		}

		/// <summary>
		/// Convert from a list of TranslationPriority ids to the corresponding TranslationPriority objects.
		/// </summary>
		public static List<Paratext.Data.ProjectProgress.TranslationPriority> GetTranslationPriorityListFromIds(IEnumerable<ScrText> scrTexts, List<string> tpIdList)
		{
			var tpList = new List<Paratext.Data.ProjectProgress.TranslationPriority>();
			foreach (var scr in scrTexts)
			{
				var priorities = Paratext.Data.ProjectProgress.TranslationPriorities.Get(scr);
				foreach (string tpId in tpIdList)
				{
					var tp = priorities.DefinedPriorities.FirstOrDefault(x => x.Id == tpId);
					if (tp != null)
						tpList.Add(tp);
				}
			}

			return tpList;
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Returns information about the scripture referenced by this item.  This will be used in
		/// comparison by our location filters.
		/// </summary>
		/// <returns></returns>
		protected abstract IEnumerable<VerseRef> GetRefForItem(T item);

		private void ChangeListener(WriteLock writeLock, WriteScope writeScope)
		{
			// Only writes to TranslationPriorities.xml in one of this adapter's projects matter
			// here, since priority filters depend on that file.
			if (!scrTexts.Any(scr => writeScope.Overlaps(WriteScope.ProjectFile(scr, "TranslationPriorities.xml"))))
				return;

			// We use the first scrText to check validity, because CurrentLocationFilter is not specific to a given ScrText
			if (!CurrentLocationFilter.FilterState.IsValid(scrTexts.First()))
				FactoryLocationFilter = DefaultLocationFilter; 

			var priorityFilter = CurrentLocationFilter as PriorityFilter<T>;
			if (priorityFilter == null)
				return;
			// Priority filters re-read their definitions so that names and membership follow the
			// edited priorities.
			CurrentLocationFilter.Initialize(scrTexts);
			OnFilterChanged();
		}

		private void locationFilterManager_AvailableFiltersChanged(object sender, EventArgs e)
		{
			AvaliableLocationFiltersChanged?.Invoke();
		}

		private void compoundFilterManager_AvailableFiltersChanged(object sender, EventArgs e)
		{
			AvaliableCompoundFiltersChanged?.Invoke();
		}

		/// <summary>
		/// Re-creates the list of available CompoundFilters.
		/// To farther customize the list, derived classes and use
		/// the AddCompoundFilter method.
		/// </summary>
		public void ReloadCompoundFilters()
		{
			// Listeners are expected to rebuild their list from the section and added events
			// raised below, ending with CompoundFilterCreated.
			compoundFilters.Clear();
			CompoundFilterCreateSection?.Invoke(FilterSection.Standard);
			foreach (var item in GetFactoryFilters())
			{
				if (item == null)
				{
					// A null entry among the factory filters is passed to listeners, with no
					// description, but it is not added to compoundFilters. It therefore does not
					// shift the saved factory indices.
					CompoundFilterAdded?.Invoke(null, null, false);
				}
				else
				{
					AddCompoundFilter(item, false);
				}
			}

			if (AllowCustomCompoundFilters)
			{
				CompoundFilterCreateSection?.Invoke(FilterSection.CustomSaved);

				// Note that we don't add duplicate filters; this can cause a mess if the filters
				// get out of sync.

				var previousCustomFilters = new Dictionary<string, CompoundFilter<T>>();
				foreach (CustomFilterManager<CustomCompoundFilter> filterManager in compoundFilterManagers)
				{
					foreach (CustomCompoundFilter state in filterManager.Filters.ToList())
					{
						var compoundFilter = ConvertToFilter(state);
						CompoundFilter<T> prevFilter;
						// A filter from another project with the same description is skipped only
						// if it is equal. Differing filters with the same description are all
						// listed, and the first one stays as the key.
						if (!previousCustomFilters.TryGetValue(compoundFilter.Description, out prevFilter) || !prevFilter.Equals(compoundFilter))
						{
							AddCompoundFilter(compoundFilter, false,
								compoundFilterManagers.Count > 1 ? filterManager.ScrText.Name : null);
							if (prevFilter == null)
								previousCustomFilters[compoundFilter.Description] = compoundFilter;
						}
					}
				}

				CompoundFilterCreateSection?.Invoke(FilterSection.CustomUnsaved);

				if (unsavedCompoundFilters.Count > 0)
				{
					foreach (var unsaved in unsavedCompoundFilters)
						AddCompoundFilter(ConvertToFilter(unsaved), true);
				}

				CompoundFilterCreateSection?.Invoke(FilterSection.Customize);
			}

			CompoundFilterCreated?.Invoke();
		}

		/// <summary>
		/// Adds a filter to the list of available filters
		/// </summary>
		/// <param name="item">The filter to add</param>
		/// <param name="isUnsaved"></param>
		/// <param name="scrTextName"></param>
		private void AddCompoundFilter(CompoundFilter<T> item, bool isUnsaved, string scrTextName = null)
		{
			if (item == null)
				return;

			compoundFilters.Add(item);
			// Descriptions are cut to maxDescriptionLen (50) characters for the list. Tooltips use
			// the full text.
			CompoundFilterAdded?.Invoke(StringUtils.LimitLength(GetFilterDescription(false, item, null, scrTextName), maxDescriptionLen), item, isUnsaved);
		}

		/// <summary>
		/// Re-creates the list of available LocationFilters.
		/// To farther customize the list, derived classes and use
		/// the AddLocationFilter method.
		/// </summary>
		public void ReloadLocationFilters()
		{
			locationFilters.Clear();

			LocationFilterCreateSection?.Invoke(FilterSection.Standard);
			foreach (LocationFilter<T> item in GetFactoryLocationFilters())
				AddLocationFilter(item, false);

			LocationFilterCreateSection?.Invoke(FilterSection.CustomSaved);
			var savedFilters = locationFilterManagers.SelectMany(fm => fm.Filters).ToList();
			if (savedFilters.Count > 0)
			{
				foreach (var saved in savedFilters.Where(AllowLocationFilter))
					AddLocationFilter(ConvertToLocationFilter(saved), false);
			}

			LocationFilterCreateSection?.Invoke(FilterSection.CustomUnsaved);

			if (unsavedLocationFilters.Count > 0)
			{
				// Unsaved filters that are no longer valid for the first ScrText are left out of
				// the list but stay in unsavedLocationFilters.
				foreach (var unsaved in unsavedLocationFilters.Where(lf => lf.IsValid(scrTexts[0])))
					AddLocationFilter(ConvertToLocationFilter(unsaved), true);
			}

			LocationFilterCreateSection?.Invoke(FilterSection.Customize);

			LocationFilterCreated?.Invoke();
		}

		private bool AllowLocationFilter(CustomLocationFilterBase filter)
		{
			if (!AllowPriorityFilters && filter is CustomPriorityFilter)
				return false;
			if (!AllowVerseRangeFilters && filter is CustomVerseRangeFilter)
				return false;
			return true;
		}

		/// <summary>
		/// Adds a location filter available for display in the list of available filters
		/// </summary>
		/// <param name="item">The filter to add.</param>
		/// <param name="isUnsaved"></param>
		private void AddLocationFilter(LocationFilter<T> item, bool isUnsaved)
		{
			if (item == null)
				return;

			locationFilters.Add(item);
			LocationFilterAdded?.Invoke(StringUtils.LimitLength(item.Description, maxDescriptionLen), item, isUnsaved);
		}

		/// <summary>
		/// Invoked when filters change.
		/// </summary>
		public virtual void OnFilterChanged()
		{
			if (FilterChanged != null)
			{
				// The event is always raised on the UI thread, whatever thread changed the filter.
				ProgressUtils.InvokeOnUIThread(() => FilterChanged());
			}
		}

		protected void InitializeFilters()
		{
			if (LocationFilter != null)
				LocationFilter.Initialize(scrTexts);
		}

		/// <summary>
		/// Describes the filter.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return GetFilterDescription(isForToolTip: true, mainFilter: CompoundFilter, locationFilter: CurrentLocationFilter);
		}
		#endregion

		#region Events
		/// <summary>
		/// Raised when the list of available compound filters changes.
		/// </summary>
		public event Action CompoundFilterCreated;
		/// <summary>
		/// Raised before a new compound filter category is allowed to be displayed.
		/// </summary>
		public event Action<FilterSection> CompoundFilterCreateSection;
		/// <summary>
		/// Raised when a new compoundFilter is added to the list of available filters
		/// </summary>
		public event Action<string, CompoundFilter<T>, bool> CompoundFilterAdded;
		/// <summary>
		/// Raised when the list of available location filters changes.
		/// </summary>
		public event Action LocationFilterCreated;
		/// <summary>
		/// Raised before a new location filter category is allowed to be displayed.
		/// </summary>
		public event Action<FilterSection> LocationFilterCreateSection;
		/// <summary>
		/// Raised when a new locationFilter is added to the list of available filters
		/// </summary>
		public event Action<string, LocationFilter<T>, bool> LocationFilterAdded;
		/// <summary>
		/// Raised when the available compound filters change.
		/// </summary>
		public event Action AvaliableCompoundFiltersChanged;
		/// <summary>
		/// Raised when the available location filters change.
		/// </summary>
		public event Action AvaliableLocationFiltersChanged;
		#endregion

		#region Properties
		public virtual bool AllowCustomCompoundFilters { get { return true; } }
		public virtual bool AllowPriorityFilters { get { return true; } }
		public virtual bool AllowVerseRangeFilters { get { return true; } }
		public virtual bool AllowAssignedToMeFilter { get { return true; } }
		public Stack<FilterSettings<T>> FilterBackStack { get; private set; }
		public Stack<FilterSettings<T>> FilterForwardStack { get; private set; }
		protected abstract FactoryLocationFilterType DefaultLocationFilter { get; }
		#endregion
	}
}
