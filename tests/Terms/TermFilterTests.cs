using System;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.Terms;
using Paratext.Data.Terms.Filters;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Terms
{
	/// <summary>
	/// The terms list filtered as the terms view does: through the filter adapter, the text
	/// provider and the counts provider.
	/// </summary>
	[Collection("ProjectModel")]
	public sealed class TermFilterTests : IDisposable
	{
		private readonly TestProject project = new TestProject();
		private readonly ScrText scrText;
		private readonly BiblicalTerms list;
		private readonly TermRenderings renderings;
		private readonly TermFilterSelectionAdapter adapter;

		public TermFilterTests()
		{
			scrText = project.Open();
			list = BiblicalTerms.GetBiblicalTerms(scrText.Settings);
			renderings = TermRenderings.GetTermRenderings(scrText);
			adapter = new TermFilterSelectionAdapter(scrText, null);
		}

		public void Dispose()
		{
			adapter.Dispose();
			renderings.CancelChanges();
			project.Dispose();
		}

		/// <summary>The glosses of the terms the adapter keeps, its filters initialized anew.</summary>
		private string[] Shown()
		{
			var counts = new RenderingCountsProvider(scrText, null, adapter);
			adapter.InitializeFilters(new BiblicalTermTextProvider(scrText), counts, list);
			return list.Terms.Where(adapter.Accept).Select(t => t.Gloss).OrderBy(g => g, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void TermsAreFilteredByRenderingsCategoryTextAndCreatedBooks()
		{
			// GEN 1:1 "In the beginning.", 1:2 "The earth.", 2:1 "Thus."; the project has GEN and EXO.
			using (renderings.UpdateLock())
			{
				renderings.GetRendering("אֱלֹהִים").RenderingsEntries = new[] { "beginning" };
				renderings.GetRendering("אֶרֶץ").RenderingsEntries = new[] { "earth" };
				renderings.GetRendering("אֶרֶץ").Denials.Add(1002001);
			}

			// The word (John) is left out: none of its occurrences is in a created book.
			Assert.Equal(new[] { "Abraham", "God", "earth; land" }, Shown());

			// God is found in its one verse; earth is missing in GEN 1:1; Abraham has no rendering.
			adapter.FactoryFilterType = TermsFactoryFilterType.Missing;
			Assert.Equal(new[] { "Abraham", "earth; land" }, Shown());
			Assert.True(adapter.AcceptOccurrenceState(false, false));
			Assert.False(adapter.AcceptOccurrenceState(true, false));
			Assert.False(adapter.AcceptOccurrenceState(false, true));

			adapter.FactoryFilterType = TermsFactoryFilterType.All;
			adapter.SetCategoryToProperNames();
			Assert.Equal(new[] { "Abraham" }, Shown());
			adapter.SetCategoryToNonProperNames();
			Assert.Equal(new[] { "God", "earth; land" }, Shown());

			adapter.FactoryFilterType = TermsFactoryFilterType.All;
			adapter.UpdateTextFilter("LAND", TextFilterType.Gloss, null);
			Assert.Equal(new[] { "earth; land" }, Shown());
			// Vowel points are ignored in the lemma.
			adapter.UpdateTextFilter("אלהים", TextFilterType.TermHebrew, null);
			Assert.Equal(new[] { "God" }, Shown());

			// Abraham occurs in GEN 17:5 and MAT 1:1; Matthew is not a created book.
			adapter.UpdateTextFilter(null, TextFilterType.Gloss, null);
			Shown();
			Assert.Equal(OccurrenceAcceptanceState.Accepted, adapter.AcceptOccurrenceReference(new VerseRef("GEN 17:5", ScrVers.English)));
			Assert.Equal(OccurrenceAcceptanceState.OutsideCreatedBooks, adapter.AcceptOccurrenceReference(new VerseRef("MAT 1:1", ScrVers.English)));
		}

		[Fact]
		public void SavedFilterStateIsReadBackInAnotherAdapter()
		{
			adapter.FactoryFilterType = TermsFactoryFilterType.Missing;
			adapter.SetCategoryToNonProperNames();
			adapter.UpdateTextFilter("earth", TextFilterType.Gloss, null);
			CustomCompoundFilter state = adapter.CompoundFilterState;

			using (var other = new TermFilterSelectionAdapter(scrText, null))
			{
				other.CompoundFilterState = state;
				Assert.Equal("earth", other.FilterText);
				Assert.Equal(TextFilterType.Gloss, other.TextFilterType);
				Assert.True(other.CurrentFilterDependsOnUpdatedCounts);
				other.InitializeFilters(new BiblicalTermTextProvider(scrText), new RenderingCountsProvider(scrText, null, other), list);
				Assert.Equal(new[] { "earth; land" }, list.Terms.Where(other.Accept).Select(t => t.Gloss));
			}
			// A factory filter is saved by its place in the list.
			adapter.FactoryFilterType = TermsFactoryFilterType.Denied;
			Assert.Equal("factory", adapter.CompoundFilterState.Settings.Single().Name);
		}

		[Fact]
		public void ARenderingsChangeReloadsTheListOnlyWhenAFilterCountsRenderings()
		{
			WriteScope written = renderings.WriteScope;

			Assert.Equal(ReloadState.InvalidateOnly, adapter.GetReloadState(renderings, written, out bool clearCaches));
			Assert.True(clearCaches);
			adapter.FactoryFilterType = TermsFactoryFilterType.Missing;
			Assert.Equal(ReloadState.FullReload, adapter.GetReloadState(renderings, written, out _));
			// A text change outside the glossary, with no verse range filter, only invalidates.
			Assert.Equal(ReloadState.InvalidateOnly, adapter.GetReloadState(null, WriteScope.ProjectText(scrText, 2, 1), out clearCaches));
			Assert.True(clearCaches);
		}
	}
}
