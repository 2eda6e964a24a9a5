using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data.Languages;
using Paratext.Data.Linguistics;
using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	public static class TextFilterTypeExtensions
	{
		public static string LocalizedString(this TextFilterType filterType)
		{
			switch(filterType)
			{
				case TextFilterType.TermGreek: return Localizer.Str("TextFilterType_1", "Greek term");
				case TextFilterType.TermHebrew: return Localizer.Str("TextFilterType_2", "Hebrew term");
				case TextFilterType.TermOther: return Localizer.Str("TextFilterType_3", "Term");
				case TextFilterType.Renderings: return Localizer.Str("TextFilterType_4", "Renderings");
				case TextFilterType.Notes: return Localizer.Str("TextFilterType_5", "Rendering descriptions");
				case TextFilterType.Glossary: return Localizer.Str("TextFilterType_6", "Glossary");
				default: return Localizer.Str("TextFilterType_7", "Gloss");
			}
		}
	}
}

namespace Paratext.Data.Terms.Filters
{
	/// <summary>
	/// Abstract base class for biblical terms filters
	/// </summary>
	public abstract class BiblicalTermsFilter : FilterComponent<Term>
	{
		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>A member of OccurrenceAcceptanceState</returns>
		public abstract OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef);

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's a found or denied rendering.
		/// </summary>
		public abstract bool AcceptOccurrenceState(bool found, bool denied);

		/// <summary>
		/// Gives a chance to initialize for a set of terms matching (as presented in Biblical Terms View)
		/// </summary>
		public virtual void Initialize(ScrText newScrText, BiblicalTermTextProvider textProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{ }

		/// <summary>
		/// This method can be called when filtering isn't being used to clear data which would otherwise be cached.
		/// </summary>
		public virtual void ClearCachedData()
		{ }
	}

	/// <summary>
	/// Base class for filters which filter based on whether a term has been translated or not.
	/// </summary>
	public abstract class RenderingsFilter : BiblicalTermsFilter
	{
		/// <summary>
		/// Currently displayed renderings
		/// </summary>
		protected TermRenderings renderings;

		/// <summary>
		/// Initialize this instance. (for a filtering pass)
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			// Each filtering pass fetches renderings again for the new project; Accept in derived
			// filters fails if Initialize has not run first.
			renderings = TermRenderings.GetTermRenderings(newScrText);
		}
	}

	/// <summary>
	/// A filter that returns only terms which are missing renderings.
	/// </summary>
	public class MissingRenderingsFilter : RenderingsFilter
	{
		private IRenderingCountsProvider countsProvider;

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new MissingRenderingsFilter();
		}

		/// <summary>
		/// Initialize this instance and membes specific for this filter type.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider newCountsProvider, BiblicalTerms btList)
		{
			// Kept before the base call so Accept can reach the counts provider passed for this
			// pass; Accept throws if Initialize never ran.
			countsProvider = newCountsProvider;
			base.Initialize(newScrText, newTextProvider, newCountsProvider, btList);
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is MissingRenderingsFilter;
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			var counts = countsProvider.GetCountsFor(term);
			// A term with zero occurrences is never reported as missing, even when its status
			// would say so.
			return counts.Total > 0 && counts.Status == BiblicalTermStatus.SomeMissing;
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 50; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_1", "Missing renderings"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>An OccurrenceAcceptanceState member</returns>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			// An occurrence counts as missing only when no rendering was found and it was not
			// explicitly denied.
			return (!found && !denied);
		}
	}

	/// <summary>
	/// A filter which shows only terms with denied renderings
	/// </summary>
	public class DeniedRenderingsFilter : RenderingsFilter
	{
		/// <summary>
		/// Clone this instance
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new DeniedRenderingsFilter();
		}

		/// <summary>
		/// returns whether the two DeniedRenderingsFilter objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is DeniedRenderingsFilter;
		}

		/// <summary>
		/// Determine whether the term shall be shown
		/// </summary>
		public override bool Accept(Term term)
		{
			var termRen = renderings.GetRendering(term.Id);
			// Assumes GetRendering returns a rendering object even for terms with no stored entry.
			return termRen.Denials.Count != 0;
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 60; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_2", "Denied renderings"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return (denied);
		}
	}

	/// <summary>
	/// A filter which shows only terms with guessed renderings
	/// </summary>
	public class GuessedRenderingsFilter : RenderingsFilter
	{
		/// <summary>
		/// Clone this instance
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new GuessedRenderingsFilter();
		}

		/// <summary>
		/// returns whether the two GuessedRenderingsFilter objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is GuessedRenderingsFilter;
		}

		/// <summary>
		/// Determine whether the term shall be shown
		/// </summary>
		public override bool Accept(Term term)
		{
			return renderings.GetRendering(term.Id).Guess;
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 61; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_3", "Guessed Renderings"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter that returns only terms which are associated with unresolved comment threads.
	/// </summary>
	public class UnresolvedDiscussionNotesFilter : RenderingsFilter
	{
		/// <summary>
		/// cache comment threads, for quick retrieval of associated BTNote information.
		/// </summary>
		protected Dictionary<string, CommentThread> termsWithDiscussionNotes;

		/// <summary>
		/// Initialize this instance and membes specific for this filter type.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			base.Initialize(newScrText, newTextProvider, countProvider, btList);
			var manager = CommentManager.Get(newScrText.SettingsScrText);
			termsWithDiscussionNotes = new Dictionary<string, CommentThread>();
			// When several BT-note threads share a term id, the last one enumerated wins, so only
			// that thread's status is checked.
			foreach (var thread in manager.FindThreads(thread => thread.IsBTNote, false, false))
				termsWithDiscussionNotes[thread.BiblicalTermId] = thread;
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new UnresolvedDiscussionNotesFilter();
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is UnresolvedDiscussionNotesFilter;
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			// Terms with no discussion thread are rejected, not treated as unresolved.
			return termsWithDiscussionNotes.TryGetValue(term.Id, out var thread)
				&& thread.Status != NoteStatus.Resolved;
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 61; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_4", "Unresolved rendering discussion notes"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}

	}

	/// <summary>
	/// A filter that returns only terms which are associated with unread comment threads.
	/// </summary>
	public class UnreadDiscussionNotesFilter : UnresolvedDiscussionNotesFilter
	{
		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new UnreadDiscussionNotesFilter();
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is UnreadDiscussionNotesFilter;
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			// Reuses the thread dictionary built by the base Initialize; only the read state is
			// tested, not resolution.
			return termsWithDiscussionNotes.TryGetValue(term.Id, out var thread)
				&& thread.ReadStatus == TagReadStatus.Unread;
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 61; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_5", "Unread rendering discussion notes"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter which shows only terms which appear in already-translated verses.
	/// </summary>
	public class TranslatedVersesFilter : BiblicalTermsFilter
	{
		private ProjectReferences projectVerses;
		private ScrText scrText;

		/// <summary>
		/// Clone this instance
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			// Copies the cached project and verse set so the clone can skip rebuilding them when
			// initialized with the same project.
			return new TranslatedVersesFilter
			{
				scrText = scrText,
				projectVerses = projectVerses
			};
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			// Try avoid decoding project verses if already done
			if (scrText != newScrText)
			{
				scrText = newScrText;
				projectVerses = new ProjectReferences(newScrText, true, 0);
			}
		}

		/// <summary>
		/// This method can be called when filtering isn't being used to clear data which would otherwise be cached.
		/// </summary>
		public override void ClearCachedData()
		{
			// Only scrText is reset; projectVerses stays allocated until the next Initialize
			// replaces it.
			scrText = null;
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 70; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_6", "Translated verses"); }
		}

		/// <summary>
		/// returns whether the two TranslatedVersesFilter objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is TranslatedVersesFilter;
		}

		/// <summary>
		/// Determine whether the term shall be shown
		/// </summary>
		public override bool Accept(Term term)
		{
			// A term passes if any one of its references falls in a verse the project already has.
			return term.References.Any(vref => projectVerses.VerseExists(vref.VerseRef.BBBCCCVVV));
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			// Before Initialize there is no verse set, so every occurrence is rejected instead of
			// throwing.
			if (projectVerses == null || !projectVerses.VerseExists(occurrenceRef.BBBCCCVVV)) {
				return OccurrenceAcceptanceState.Rejected;
			}
			return OccurrenceAcceptanceState.Accepted;
		}

		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter which shows only terms which contain specified text.
	/// </summary>
	public class FindTextFilter : RenderingsFilter
	{
		private readonly ScrText scrText;
		private readonly TextSearcher searcher;
		private BiblicalTermTextProvider textProvider;
		private GlossaryParser glossaryParser;

		public FindTextFilter(string filterText, TextFilterType filterType, LanguageId languageId, ScrText scrText)
		{
			FilterText = filterText;
			FilterTextType = filterType;
			LanguageId = languageId;
			this.scrText = scrText;
			// The searcher is built once from the filter text here, so FilterText cannot change
			// after construction.
			this.searcher = new TextSearcher(filterText, true, true, true);
		}

		public string FilterText { get; }

		public TextFilterType FilterTextType { get; }

		public LanguageId LanguageId { get; }

		/// <summary>
		/// Clone this instance
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new FindTextFilter(FilterText, FilterTextType, LanguageId, scrText);
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			textProvider = newTextProvider;
			// The glossary parser is built only for glossary searches; for other types it stays
			// null and is never used.
			if (FilterTextType == TextFilterType.Glossary)
				glossaryParser = new GlossaryParser(newScrText);
			base.Initialize(newScrText, newTextProvider, countProvider, btList);
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			FindTextFilter textFilter = other as FindTextFilter;
			return textFilter != null &&
				FilterText == textFilter.FilterText &&
				FilterTextType == textFilter.FilterTextType &&
				Equals(LanguageId, textFilter.LanguageId);
		}
		/// <summary>
		/// Determine whether the term shall be shown
		/// </summary>
		public override bool Accept(Term term)
		{
			// An empty search text matches every term.
			if (string.IsNullOrEmpty(FilterText)) return true;	// null filter

			switch (FilterTextType)
			{
				case TextFilterType.TermGreek:
				case TextFilterType.TermHebrew:
				case TextFilterType.TermOther:
					// The null-conditional passes null to IsMatch when no text provider was given,
					// so the match result then depends on how IsMatch treats null.
					return searcher.IsMatch(textProvider?.GetLemma(term));
				case TextFilterType.Gloss:
					return searcher.IsMatch(textProvider?.GetGloss(term));
				case TextFilterType.OtherGloss:
					return searcher.IsMatch(textProvider?.GetAdditionalGlosses(term, LanguageId));
				case TextFilterType.Renderings:
					// Unlike the other cases this one dereferences textProvider directly, so it
					// needs Initialize to have supplied one.
					return textProvider.GetRenderings(term).Any(ren => searcher.IsMatch(ren));
				case TextFilterType.Notes:
					return searcher.IsMatch(textProvider?.GetNotes(term));
				case TextFilterType.Glossary:
					var ren = renderings.GetRendering(term.Id);
					// Terms without a glossary key never match, even if the parser holds a
					// matching definition.
					if (string.IsNullOrEmpty(ren.Glossary))
						return false;
					// The glossary key itself is tried first; only if it fails is the parsed
					// definition searched.
					if (searcher.IsMatch(ren.Glossary))
						return true;
					return searcher.IsMatch(glossaryParser?.GetDefinition(ren.Glossary));
				default:
					return true;
			}
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 40; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get
			{
				// The placeholder takes the name of what is searched: the gloss language, the
				// other-gloss language, the project name or the term type.
				var description = Localizer.Str("BiblicalTermsFilter_7", "Find {0}:");
				if (FilterTextType == TextFilterType.Gloss)
				{
					description = string.Format(description, TermLocalizations.Localizations.Language);
				}
				else if (FilterTextType == TextFilterType.OtherGloss)
				{
					description = string.Format(description,
						LanguageIdHelper.GetUILanguageName(this.LanguageId));
				}
				else if (FilterTextType == TextFilterType.Renderings)
				{
					description = string.Format(description, scrText.Name);
				}
				else
				{
					description = string.Format(description, FilterTextType.LocalizedString());
				}

				// For example a Hebrew search for "abc" reads "Find Hebrew term: abc".
				return $"{description} {FilterText}";
			}
		}
	}

	/// <summary>
	/// A filter that returns terms having glossaries.
	/// </summary>
	public class GlossaryFilter : BiblicalTermsFilter
	{
		/// <summary>
		/// Set only in Initialize; Accept throws if called before it.
		/// </summary>
		private TermRenderings renderings;

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new GlossaryFilter();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			this.renderings = TermRenderings.GetTermRenderings(newScrText);
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is GlossaryFilter;
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			// Assumes a rendering object exists for every term id, as in the other renderings
			// filters.
			return !string.IsNullOrEmpty(renderings.GetRendering(term.Id).Glossary);
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 90; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_8", "Glossary entries"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>An OccurrenceAcceptanceState member</returns>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter that returns terms having rendering descriptions.
	/// </summary>
	public class NotesFilter : RenderingsFilter
	{
		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new NotesFilter();
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is NotesFilter;
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			return !string.IsNullOrEmpty(renderings.GetRendering(term.Id).Notes);
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 80; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get { return Localizer.Str("BiblicalTermsFilter_9", "Rendering description"); }
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>An OccurrenceAcceptanceState member</returns>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter that returns terms having any of the selected categories.
	/// </summary>
	public class CategoryFilter : BiblicalTermsFilter
	{
		private readonly HashSet<string> categories;
		private bool hasCategories = false;

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public CategoryFilter(params string[] categories) : this((IEnumerable<string>)categories) { }

		/// <summary>
		/// Initialize this instance from a collection.
		/// </summary>
		public CategoryFilter(IEnumerable<string> categories)
		{
			// Duplicate categories collapse in the set; an empty list is refused because it would
			// match nothing.
			this.categories = new HashSet<string>(categories);
			if (this.categories.Count == 0)
				throw new ArgumentException("Empty category list should not create a filter");
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			// When the term list has no domain or category data, this filter lets every term
			// through.
			hasCategories = btList.ContainsDomainsOrCategories;
		}

		/// <summary>
		/// Get filtered categories.
		/// </summary>
		public IEnumerable<string> Categories => this.categories;

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new CategoryFilter(this.categories);
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			CategoryFilter otherFilter = other as CategoryFilter;
			// Order-independent set equality: same count and every category present in the other.
			return otherFilter != null && categories.Count == otherFilter.categories.Count &&
				categories.All(cat => otherFilter.categories.Contains(cat));
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			// A term is accepted if any one of its category ids is selected.
			return !hasCategories || term.CategoryIds.Any(id => categories.Contains(id));
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 20; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get
			{
				string categoryList =
					String.Join(", ", categories.Select(selCat => TermLocalizations.Localizations.GetCategoryLocalization(selCat)));
				return String.Format(Localizer.Str("BiblicalTermsFilter_10", "Categories: {0}"), categoryList);
			}
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>An OccurrenceAcceptanceState member</returns>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter that returns terms which have any of the selected domains.
	/// </summary>
	public class SemanticDomainFilter : BiblicalTermsFilter
	{
		private bool hasDomains;
		private readonly HashSet<string> domains;

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public SemanticDomainFilter(params string[] domains) : this((IEnumerable<string>)domains) { }

		/// <summary>
		/// Initialize this instance from a collection.
		/// </summary>
		public SemanticDomainFilter(IEnumerable<string> domains)
		{
			// Domains are trimmed so that " 5.9" and "5.9" are stored as one entry, matching the
			// trimmed values in Accept.
			this.domains = new HashSet<string>(domains.Select(d => d.Trim()));
			if (this.domains.Count == 0)
				throw new ArgumentException("Empty domains list should not create a filter");
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			hasDomains = btList.ContainsDomainsOrCategories;
		}

		/// <summary>
		/// Get filtered semantic domains.
		/// </summary>
		public IEnumerable<string> Domains => this.domains;

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new SemanticDomainFilter(this.domains);
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			SemanticDomainFilter otherFilter = other as SemanticDomainFilter;
			return otherFilter != null && domains.Count == otherFilter.domains.Count &&
				domains.All(domain => otherFilter.domains.Contains(domain));
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			// Without domain data in the term list, every term passes.
			if (!hasDomains)
				return true;

			// Some semantic domains in our data have multiple domains in the single element, e.g. ("5.9, 5.17").
			// So we split any entry
			return term.SemanticDomains.SelectMany(x => x.Split(',').Select(d => d.Trim()))
				.Any(domain => domains.Contains(domain));
		}


		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			get { return 30; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description
		{
			get
			{
				string domainList =
					String.Join(", ", domains.Select(selDom => TermLocalizations.Localizations.GetDomainLocalization(selDom)));
				return String.Format(Localizer.Str("BiblicalTermsFilter_11", "Semantic Domains: {0}"), domainList);
			}
		}

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>An OccurrenceAcceptanceState member</returns>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}

	/// <summary>
	/// A filter that hides terms none of whose occurrences are inside the project's created books
	/// </summary>
	public class TermProjectBookFilter : BiblicalTermsFilter
	{
		private BookSet projectBooks;

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override FilterComponent<Term> Clone()
		{
			return new TermProjectBookFilter();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize(ScrText newScrText, BiblicalTermTextProvider newTextProvider,
			IRenderingCountsProvider countProvider, BiblicalTerms btList)
		{
			projectBooks = newScrText.Settings.BooksPresentSet;
		}

		/// <summary>
		/// returns whether the two objects are equal
		/// </summary>
		protected override bool Equals(FilterComponent<Term> other)
		{
			return other is TermProjectBookFilter;
		}

		/// <summary>
		/// Determines whether the term meets the filter.
		/// </summary>
		public override bool Accept(Term term)
		{
			// A null term is rejected rather than throwing.
			if (term == null)
				return false;
			// Some terms are only referenced in books that are not in the project,
			// So only show this term if it has an occurrence that is in existing books.
			return term.VerseRefs().Any(r => projectBooks?.IsSelected(r.BookNum) ?? false);
		}

		/// <summary>
		/// Suggests the relative priority of this filter.
		/// </summary>
		public override int Priority
		{
			// Priority 0 ranks this filter apart from the others, which run from 20 to 90.
			get { return 0; }
		}

		/// <summary>
		/// A description of the filtering rule that the user can understand
		/// </summary>
		public override string Description => "";

		/// <summary>
		/// Returns OccurrenceAcceptanceState.Accepted if an occurrence is to be shown,
		/// OccurrenceAcceptanceState.Rejected if an occurrence is not to be shown, or
		/// OccurrenceAcceptanceState.OutsideCreatedBooks if the filter doesn't care.
		/// </summary>
		/// <param name="occurrenceRef">Occurrence reference for consideration.</param>
		/// <returns>An OccurrenceAcceptanceState member</returns>
		public override OccurrenceAcceptanceState AcceptOccurrenceReference(VerseRef occurrenceRef)
		{
			// Occurrences outside the project's books are marked OutsideCreatedBooks rather than
			// Rejected, so they can be treated differently from filtered-out occurrences.
			if (projectBooks == null || !projectBooks.IsSelected(occurrenceRef.BookNum))
			{
				return OccurrenceAcceptanceState.OutsideCreatedBooks;
			}
			return OccurrenceAcceptanceState.Accepted;
		}

		/// <summary>
		/// Returns whether an occurrence should be shown based on whether it's missing or denied rendering.
		/// </summary>
		public override bool AcceptOccurrenceState(bool found, bool denied)
		{
			return true;
		}
	}
}
