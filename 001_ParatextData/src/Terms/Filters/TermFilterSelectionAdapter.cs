/*
 * Filters biblical terms for a project. It pairs a CompoundFilter<Term>, in which every filter
 * built here starts with a TermProjectBookFilter, with a location filter, and it converts those
 * filters to and from saved CustomCompoundFilter settings keyed by the constants below. Non-UI
 * callers change the text or category filter and call InitializeFilters before filtering. They
 * then test occurrences with AcceptOccurrenceReference and AcceptOccurrenceState. GetReloadState
 * uses the scope of a write to decide whether caches must be cleared and whether the term list
 * must be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data.Filters;
using Paratext.Data.Languages;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Terms.Filters
{
	/// <summary>
	/// In addition to interacting with FilterSelectionController as an adapter, this class also provides a small API for
	/// non-UI logic that needs to work with the filter. This allows FilterSelectionController not to be used at all, while
	/// still giving those other bits of logic the a way of doing filtering.
	/// </summary>
	public class TermFilterSelectionAdapter : FilterSelectionAdapter<Term>
	{
		/// <summary>
		/// This is the project searched by FindTextFilter and whose Guid tags every term, while
		/// versification always comes from the base's scrTexts[0].
		/// </summary>
		private readonly ScrText scrText;
		/// <summary>
		/// Builds the define-filter form and is set to null on Dispose.
		/// </summary>
		private Func<LocationFilter<Term>, IEnumerable<CustomFilterManager<CustomCompoundFilter>>, CustomCompoundFilter, IDefineFilterForm> _createFilterForm;

		/// <summary>
		/// These are the setting names stored in a CustomCompoundFilter. ConvertToFilter and
		/// ConvertFromFilter must use the same names, because an unknown name is silently skipped
		/// when a saved filter is loaded.
		/// </summary>
		public const string textFilterKey = "textFilter";
		public const string categoriesKey = "categories";
		public const string domainsKey = "domains";
		public const string hideUntranslatedKey = "hideUntranslated";
		public const string termsWithGlossaryEntriesKey = "termsWithGlossaryEntries";
		public const string termsWithNotesKey = "termsWithNotes";
		public const string missingRenderingsKey = "missingRenderings";
		public const string deniedRenderingsKey = "deniedRenderings";
		public const string guessedRenderingsKey = "guessedRenderings";
		public const string unresolvedDiscussionNotesKey = "unresolvedDiscussionNotes";
		public const string unreadDiscussionNotesKey = "unreadDiscussionNotes";

		public TermFilterSelectionAdapter(ScrText scrText, Func<LocationFilter<Term>, IEnumerable<CustomFilterManager<CustomCompoundFilter>>, CustomCompoundFilter, IDefineFilterForm> createFilterForm, LocationFilter<Term> initialLocationFilter = null) :
			base(scrText)
		{
			_createFilterForm = createFilterForm;
			this.scrText = scrText;
			if (initialLocationFilter != null)
				LocationFilter = initialLocationFilter;
			// Starts with the plain all-terms filter: the project-book component alone, with an
			// empty description.
			SetCompoundFilter(
				new CompoundFilter<Term>(true, null, "", new TermProjectBookFilter()),
				false);
		}

		public string FilterText
		{
			get
			{
				var lookupTextFilter = CompoundFilter.GetFilterComponent<FindTextFilter>();
				if (lookupTextFilter != null)
					return lookupTextFilter.FilterText;
				// Returns an empty string, not null, when no text filter is active.
				return "";
			}
		}

		/// <summary>
		/// Reports Gloss when there is no text filter, the same fallback that
		/// ParseTextFilterSetting uses.
		/// </summary>
		public TextFilterType TextFilterType =>
			CompoundFilter.GetFilterComponent<FindTextFilter>()?.FilterTextType ?? TextFilterType.Gloss;

		public LanguageId TextFilterLanguageId => CompoundFilter.GetFilterComponent<FindTextFilter>()?.LanguageId;

		public TermsFactoryFilterType FactoryFilterType
		{
			// This is write-only and replaces the whole compound filter with a factory filter,
			// dropping any text or category component.
			set { CompoundFilter = CreateCompoundFilter(value); }
		}

		public bool CurrentFilterDependsOnUpdatedCounts
		{
			get
			{
				// These two filters depend on rendering counts, so their results go stale when
				// counts change.
				return CompoundFilter.GetFilterComponent<MissingRenderingsFilter>() != null ||
					CompoundFilter.GetFilterComponent<DeniedRenderingsFilter>() != null;
			}
		}

		/// <summary>
		/// Checks three overlaps in order: the renderings' own write scope, the glossary start,
		/// then the location verse range. Any overlap sets clearCaches. For example, a glossary
		/// write while a Gloss text filter is active sets clearCaches but does not return, so the
		/// verse-range check still decides the result.
		/// </summary>
		public ReloadState GetReloadState(TermRenderings renderings, WriteScope writeScope, out bool clearCaches)
		{
			clearCaches = false;
			if (renderings != null && writeScope.Overlaps(renderings.WriteScope))
			{
				clearCaches = true;
				if (CompoundFilter.GetFilterComponent<DeniedRenderingsFilter>() != null ||
					CompoundFilter.GetFilterComponent<MissingRenderingsFilter>() != null)
				{
					return ReloadState.FullReload;
				}

				return ReloadState.InvalidateOnly;
			}

			// The glossary is tested at GLO 1:1 only, in the first project's versification.
			var glossaryStartRef = new VerseRef(Canon.BookIdToNumber("GLO"), 1, 1, scrTexts[0].Settings.Versification);
			if (writeScope.OverlapsVerseRange(scrText, glossaryStartRef, glossaryStartRef))
			{
				clearCaches = true;

				if (TextFilterType == TextFilterType.Glossary)
					return ReloadState.FullReload;
			}

			var verseRangeFilter = LocationFilter as VerseRangeFilter<Term>;
			// When the location filter is not a verse range, every write counts as falling inside
			// it.
			if (verseRangeFilter == null ||
				writeScope.OverlapsVerseRange(
					scrText,
					new VerseRef(verseRangeFilter.FirstReferenceBBBCCCVVV, scrTexts[0].Settings.Versification),
					new VerseRef(verseRangeFilter.LastReferenceBBBCCCVVV, scrTexts[0].Settings.Versification)))
			{
				clearCaches = true;

				// Hiding untranslated terms depends on verse text, so a change in range can change
				// which terms pass.
				if (CompoundFilter.GetFilterComponent<TranslatedVersesFilter>() != null)
					return ReloadState.FullReload;

				return ReloadState.InvalidateOnly;
			}

			// Nothing relevant overlapped, so clearCaches stays false.
			return ReloadState.None;
		}

		public void UpdateTextFilter(string searchText, TextFilterType searchType, LanguageId languageId)
		{
			// Passes null for a null or empty search, so no FindTextFilter is built for it.
			UpdateFilter<FindTextFilter>(
				string.IsNullOrEmpty(searchText) ?
				null :
				new FindTextFilter(searchText, searchType, languageId, scrText));
		}

		public void InitializeFilters(
			BiblicalTermTextProvider textProvider,
			IRenderingCountsProvider countProvider,
			BiblicalTerms BTlist)
		{
			// The foreach casts each active filter to BiblicalTermsFilter, so any other component
			// type throws InvalidCastException. The base InitializeFilters runs only after every
			// component is set up.
			foreach (BiblicalTermsFilter biblicalTermsFilter in CompoundFilter.ActiveFilters)
				biblicalTermsFilter.Initialize(scrTexts[0], textProvider, countProvider, BTlist);

			InitializeFilters();
		}

		public void ClearCachedData()
		{
			foreach (BiblicalTermsFilter biblicalTermsFilter in CompoundFilter.ActiveFilters)
				biblicalTermsFilter.ClearCachedData();
		}

		public virtual OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			// Components are checked in order and the first state other than Accepted is returned.
			// The location filter is consulted only if every component accepts.
			foreach (BiblicalTermsFilter biblicalTermsFilter in CompoundFilter.ActiveFilters)
			{
				var result = biblicalTermsFilter.AcceptOccurrenceReference(occurrenceRef);
				if (result != OccurrenceAcceptanceState.Accepted)
					return result;
			}
				
			// A rejection by the location filter is reported as OutsideVerseRange.
			if (!LocationFilter.AcceptReference(occurrenceRef))
					return OccurrenceAcceptanceState.OutsideVerseRange;

			return OccurrenceAcceptanceState.Accepted;
		}

		public bool AcceptOccurrenceState(bool found, bool denied)
		{
			// All stops at the first filter that rejects, and with no active filters the state is
			// accepted.
			return CompoundFilter.ActiveFilters.Cast<BiblicalTermsFilter>().All(filter => filter.AcceptOccurrenceState(found, denied));
		}

		public void SetCategoryToProperNames()
		{
			// Replaces any category filter with one holding only PN.
			UpdateFilter<CategoryFilter>(new CategoryFilter(new[] { "PN" }));
		}

		public void SetCategoryToNonProperNames()
		{
			// Lists every category code used here except PN.
			UpdateFilter<CategoryFilter>(new CategoryFilter(new[] { "AT", "BE", "FA", "FL", "MI", "RE", "RI" }));
		}

		protected override string CompoundFilterAdapterKey { get { return "Terms"; } }

		public static FilterSetting CreateTextSetting(string filterText, TextFilterType type, LanguageId languageId)
		{
			// The value is text|type|language; for example, "lamb", Gloss and no language give
			// "lamb|Gloss|".
			return new FilterSetting(textFilterKey, filterText + "|" + type + "|" + languageId?.Id);
		}

		public static FilterSetting CreateDomainSetting(IEnumerable<string> domains)
		{
			// The list is joined with commas, and ConvertToFilter splits it on commas again.
			return new FilterSetting(domainsKey, string.Join(",", domains));
		}

		public static FilterSetting CreateCategorySetting(IEnumerable<string> categories)
		{
			return new FilterSetting(categoriesKey, string.Join(",", categories));
		}

		public static bool ParseTextFilterSetting(string setting, out string filterText, out TextFilterType filterType, out LanguageId languageId)
		{
			// The language part is optional, so "lamb|Gloss" parses with a null language. An empty
			// text part returns false with Gloss and null outputs.
			var strs = setting.Split('|');
			if (!string.IsNullOrEmpty(strs[0]))
			{
				filterText = strs[0];
				languageId = strs.Length >= 3 && !string.IsNullOrEmpty(strs[2]) ? LanguageId.FromEthnologueCode(strs[2]) : null;
				filterType = EnumUtils.ParseString<TextFilterType>(strs[1]);
				return true;
			}
			else
			{
				filterText = null;
				languageId = null;
				filterType = TextFilterType.Gloss;
				return false;
			}
		}

		public override string AllItemsDescription
		{
			get { return "All terms".Localize("TermFilterSelectionAdapter"); }
		}

		public override string CompoundFiltersTooltip
		{
			get { return "Current Biblical Terms Filter".Localize("TermFilterSelectionAdapter"); }
		}

		protected override FactoryLocationFilterType DefaultLocationFilter
		{
			get { return FactoryLocationFilterType.AllItems; }
		}

		public override LocationFilterHelpText HelpText
		{
			get { return new LocationFilterHelpText(); }
		}

		protected override IEnumerable<VerseRef> GetRefForItem(Term item)
		{
			// Each reference is moved into the first project's versification so location filtering
			// compares like with like.
			return item.VerseRefs().Select(ChangeToProjectVersification);
		}

		protected override HexId GetScrTextIdForItem(Term item)
		{
			// Every term maps to this same project.
			return scrText.Guid;
		}

		public override CompoundFilter<Term> ConvertToFilter(CustomCompoundFilter filter)
		{
			var components = new List<FilterComponent<Term>>();
			// The project-book component is added first, as in the factory filters.
			components.Add(new TermProjectBookFilter());

			foreach (var setting in filter.Settings)
			{
				switch (setting.Name)
				{
					case textFilterKey:
						{
							string filterText;
							TextFilterType filterType;
							LanguageId languageId;
							// A text setting with empty text adds nothing, and names not in the
							// switch are ignored.
							if (!ParseTextFilterSetting(setting.Value, out filterText, out filterType, out languageId))
								continue;
							components.Add(new FindTextFilter(filterText, filterType, languageId, scrText));
							break;
						}
					case categoriesKey:
						components.Add(new CategoryFilter(setting.Value.Split(',')));
						break;
					case domainsKey:
						components.Add(new SemanticDomainFilter(setting.Value.Split(',')));
						break;
					case hideUntranslatedKey:
						components.Add(new TranslatedVersesFilter());
						break;
					case termsWithGlossaryEntriesKey:
						components.Add(new GlossaryFilter());
						break;
					case missingRenderingsKey:
						components.Add(new MissingRenderingsFilter());
						break;
					case deniedRenderingsKey:
						components.Add(new DeniedRenderingsFilter());
						break;
					case guessedRenderingsKey:
						components.Add(new GuessedRenderingsFilter());
						break;
					case termsWithNotesKey:
						components.Add(new NotesFilter());
						break;
					case unresolvedDiscussionNotesKey:
						components.Add(new UnresolvedDiscussionNotesFilter());
						break;
					case unreadDiscussionNotesKey:
						components.Add(new UnreadDiscussionNotesFilter());
						break;
				}
			}

			return new CompoundFilter<Term>(false, null, filter.Description, components);
		}
		public override CustomCompoundFilter ConvertFromFilter(CompoundFilter<Term> filter)
		{
			// Only components with a key are saved. TermProjectBookFilter is not saved because
			// ConvertToFilter always adds it back.
			var customFilter = new CustomCompoundFilter();
			customFilter.Description = filter.Description;

			var textFilter = filter.GetFilterComponent<FindTextFilter>();
			if (textFilter != null)
				customFilter.Settings.Add(CreateTextSetting(textFilter.FilterText,  textFilter.FilterTextType, textFilter.LanguageId));

			var categoryFilter = filter.GetFilterComponent<CategoryFilter>();
			if (categoryFilter != null)
				customFilter.Settings.Add(CreateCategorySetting(categoryFilter.Categories));

			var domainFilter = filter.GetFilterComponent<SemanticDomainFilter>();
			if (domainFilter != null)
				customFilter.Settings.Add(CreateDomainSetting(domainFilter.Domains));

			if (filter.GetFilterComponent<TranslatedVersesFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(hideUntranslatedKey, ""));

			if (filter.GetFilterComponent<GlossaryFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(termsWithGlossaryEntriesKey, ""));

			if (filter.GetFilterComponent<NotesFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(termsWithNotesKey, ""));

			if (filter.GetFilterComponent<MissingRenderingsFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(missingRenderingsKey, ""));

			if (filter.GetFilterComponent<DeniedRenderingsFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(deniedRenderingsKey, ""));

			if (filter.GetFilterComponent<GuessedRenderingsFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(guessedRenderingsKey, ""));

			if (filter.GetFilterComponent<UnresolvedDiscussionNotesFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(unresolvedDiscussionNotesKey, ""));

			if (filter.GetFilterComponent<UnreadDiscussionNotesFilter>() != null)
				customFilter.Settings.Add(new FilterSetting(unreadDiscussionNotesKey, ""));

			return customFilter;
		}

		protected override IEnumerable<CompoundFilter<Term>> GetFactoryFilters()
		{
			// The factory filters are offered in this order.
			yield return CreateCompoundFilter(TermsFactoryFilterType.All);
			yield return CreateCompoundFilter(TermsFactoryFilterType.Missing);
			yield return CreateCompoundFilter(TermsFactoryFilterType.Denied);
			yield return CreateCompoundFilter(TermsFactoryFilterType.OldNotes);
			yield return CreateCompoundFilter(TermsFactoryFilterType.Glossary);
			yield return CreateCompoundFilter(TermsFactoryFilterType.UnresolvedNotes);
			yield return CreateCompoundFilter(TermsFactoryFilterType.UnreadNotes);
		}
		private static CompoundFilter<Term> CreateCompoundFilter(TermsFactoryFilterType type)
		{
			switch (type)
			{
				case TermsFactoryFilterType.Missing:
					return CreateCompoundFilter("Missing renderings".Localize("TermFilterSelectionAdapter"),
						new MissingRenderingsFilter());
				case TermsFactoryFilterType.Denied:
					return CreateCompoundFilter("Denied renderings".Localize("TermFilterSelectionAdapter"),
						new DeniedRenderingsFilter());
				case TermsFactoryFilterType.OldNotes:
					return CreateCompoundFilter("Rendering description".Localize("TermFilterSelectionAdapter"),
						new NotesFilter());
				case TermsFactoryFilterType.Glossary:
					return CreateCompoundFilter("Glossary entries".Localize("TermFilterSelectionAdapter"),
						new GlossaryFilter());
				case TermsFactoryFilterType.UnresolvedNotes:
					return CreateCompoundFilter("Unresolved rendering discussion notes".Localize("TermFilterSelectionAdapter"),
						new UnresolvedDiscussionNotesFilter());
				case TermsFactoryFilterType.UnreadNotes:
					return CreateCompoundFilter("Unread rendering discussion notes".Localize("TermFilterSelectionAdapter"),
						new UnreadDiscussionNotesFilter());
				default:
					// All and any type not listed fall back to the project-book filter alone, with
					// no description.
					return new CompoundFilter<Term>(true, null, "", new TermProjectBookFilter());
			}
		}

		private static CompoundFilter<Term> CreateCompoundFilter(
			string description,
			FilterComponent<Term> filterPart)
		{
			return new CompoundFilter<Term>(true, null, description, new TermProjectBookFilter(), filterPart);
		}

		private VerseRef ChangeToProjectVersification(VerseRef vref)
		{
			ScrVers projectVersification = scrTexts[0].Settings.Versification;
			// When the versification already matches, the reference is returned as it is.
			if (vref.Versification == projectVersification)
				return vref;

			// Don't simply use vref.ChangeVersification because it will leave the original
			// VerseRef mangled to the new versification. Instead, make a copy of the
			// original VerseRef and change its versification, then use that new
			// VerseRef to generate a new VerseRef copy from the new versification.
			VerseRef newVerseRef = vref;
			projectVersification.ChangeVersification(ref newVerseRef);

			return newVerseRef;
		}

		public override IDefineFilterForm GetDefineFilterForm(IEnumerable<CustomFilterManager<CustomCompoundFilter>> filterManagers, CustomCompoundFilter filterState)
		{
			// Returns null when no factory was given or after Dispose.
			return _createFilterForm?.Invoke(LocationFilter, filterManagers, filterState);
		}

		public override void Dispose()
		{
			// The delegate is cleared before base disposal, so it is no longer referenced.
			_createFilterForm = null;
			base.Dispose();
		}
	}
}
