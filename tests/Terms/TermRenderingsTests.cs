using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Terms;
using Paratext.Data.Terms.Filters;
using PtxUtils;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Terms
{
	/// <summary>
	/// A project's renderings of terms: stored, saved, read back, changes cancelled; counted in the text.
	/// </summary>
	[Collection("ProjectModel")]
	public sealed class TermRenderingsTests : IDisposable
	{
		private const string Earth = "אֶרֶץ";
		private readonly TestProject project = new TestProject();
		private readonly ScrText scrText;
		private readonly Term earth;
		// Held for the whole test: the cache keeps a file with unsaved changes only weakly.
		private readonly TermRenderings renderings;

		public TermRenderingsTests()
		{
			scrText = project.Open();
			earth = BiblicalTerms.GetBiblicalTerms(scrText.Settings).Get(Earth);
			renderings = TermRenderings.GetTermRenderings(scrText);
		}

		public void Dispose()
		{
			// Drops the lock left by unsaved changes (the next test's project has the same id).
			renderings.CancelChanges();
			project.Dispose();
		}

		private TermRendering SetRendering(params string[] entries)
		{
			using (renderings.UpdateLock())
			{
				TermRendering rendering = renderings.GetRendering(Earth);
				rendering.RenderingsEntries = entries;
				rendering.Denials.Add(1002001);
				rendering.Notes = "The dry land.";
				return rendering;
			}
		}

		[Fact]
		public void RenderingsAreSavedReadBackAndCancelled()
		{
			SetRendering("earth (the ground)", "land");
			renderings.Save();

			var read = Memento.GetXml<TermRenderingsList>(Path.Combine(project.Dir, "TermRenderings.xml")).GetRendering(Earth);
			Assert.Equal(new[] { "earth (the ground)", "land" }, read.RenderingsEntries);
			Assert.Equal(new[] { 1002001 }, read.Denials);
			Assert.Equal("The dry land.", read.Notes);
			Assert.Equal("earth", TermRendering.RemoveNotesFromRenderingEntry(read.RenderingsEntries.First(), out string note));
			Assert.Equal("the ground", note);

			using (renderings.UpdateLock())
				renderings.GetRendering(Earth).RenderingsEntries = new[] { "soil" };
			renderings.CancelChanges();
			Assert.Equal(new[] { "earth (the ground)", "land" }, renderings.GetRendering(Earth).RenderingsEntries);
		}

		[Fact]
		public void CountsFoundMissingAndDeniedOccurrences()
		{
			// GEN 1:1 "In the beginning." (missing), 1:2 "The earth." (found), 2:1 "Thus." (denied)
			TermRendering rendering = SetRendering("earth");

			RenderingCounts counts = rendering.GetMatcher().RecheckItem(scrText, null, earth.VerseRefs());

			Assert.Equal((1, 1, 1), (counts.Found, counts.Missing, counts.Denied));
			Assert.Equal(BiblicalTermStatus.SomeMissing, counts.Status);
			var provider = new RenderingCountsProvider(scrText, null, null);
			Assert.Equal(3, provider.GetCountsFor(earth).Total);
		}

		[Fact]
		public void PatternRenderingMatchesAndAFoundVerseLosesItsDenial()
		{
			TermRendering rendering = SetRendering("the *", "bogus");
			rendering.Denials.Add(1001002);

			RenderingCounts counts = rendering.GetMatcher().RecheckItem(scrText, null, earth.VerseRefs());

			// "the *" is found in GEN 1:1 ("In the beginning") and 1:2 ("The earth").
			Assert.Equal((2, 0, 1), (counts.Found, counts.Missing, counts.Denied));
			Assert.Equal(new[] { 1002001 }, rendering.Denials);
			Assert.Equal(BiblicalTermStatus.AllFoundOrDenied, counts.Status);
		}

		[Fact]
		public void RenderingsMadeOnlyOfWildcardsAreRefused()
		{
			Assert.Throws<ArgumentException>(() => TermRenderingMatcher.ValidateRendering(new[] { "* *" }));
			Assert.Throws<ArgumentException>(() => TermRenderingMatcher.ValidateRendering(new[] { "** earth" }));
			TermRenderingMatcher.ValidateRendering(new[] { "ear* (note)" });
		}
	}
}
