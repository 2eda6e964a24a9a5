using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Linguistics;
using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Terms.Filters
{
	/// <summary>
	/// Provides access to biblical term renderings summary for given term's ID.
	/// </summary>
	public sealed class RenderingCountsProvider : IRenderingCountsProvider
	{
		private readonly ScrText scrText;
		private readonly LexicalAnalyser lexicalAnalyser;
		private readonly TermRenderings renderings;
		private readonly TermFilterSelectionAdapter filterAdapter;

		/// <summary>
		/// Keyed by the Unicode-normalized term id, so ids that differ only in composition share
		/// one cached entry.
		/// </summary>
		private readonly Dictionary<string, RenderingCounts> termStatistics = new Dictionary<string, RenderingCounts>();

		private readonly object syncObject = new object();

		public RenderingCountsProvider(
			ScrText scrText,
			LexicalAnalyser lexicalAnalyser,
			TermFilterSelectionAdapter filterAdapter)
		{
			this.scrText = scrText;
			this.lexicalAnalyser = lexicalAnalyser;
			this.filterAdapter = filterAdapter;
			this.renderings = TermRenderings.GetTermRenderings(scrText);
		}

		/// <summary>
		/// Cleans the cache.
		/// </summary>
		public void Clear()
		{
			lock(syncObject)
			{
				this.termStatistics.Clear();
			}
		}

		/// <summary>
		/// Removes a particular rendering from the cache
		/// </summary>
		/// <param name="renderingId">Rendering identifier.</param>
		public void Remove(string renderingId)
		{
			lock (syncObject)
			{
				// The id is normalized the same way as in GetCountsFor; otherwise a differently
				// composed id would leave a stale entry.
				this.termStatistics.Remove(renderingId.Normalize());
			}
		}

		public RenderingCounts GetCountsFor(Term term)
		{
			lock (syncObject)
			{
				RenderingCounts statistics;
				string id = term.Id.Normalize();
				// The calculation runs inside the lock, so concurrent callers wait rather than
				// computing the same term twice; a slow recheck blocks all lookups.
				if (!termStatistics.TryGetValue(id, out statistics))
					termStatistics[id] = statistics = CalculateTermStatistics(term);
				return statistics;
			}
		}

		private RenderingCounts CalculateTermStatistics(Term term)
		{
			// Counts are cached until Remove or Clear is called; rendering or text changes are not
			// picked up on their own.
			return renderings.GetRendering(term.Id.Normalize()).GetMatcher()
				.RecheckItem(scrText, lexicalAnalyser, term.VerseRefs(), filterAdapter);
		}
	}

	/// <summary>
	/// TermFilterSelectionAdapter based on current selected rendering, History of settings, and current location
	/// </summary>
	public class TermRenderingFilterSelectionAdapter : TermFilterSelectionAdapter
	{
		/// <summary>
		/// Initialize this instance
		/// </summary>
		public TermRenderingFilterSelectionAdapter(
		    ScrText scrText,
		    Func<LocationFilter<Term>, IEnumerable<CustomFilterManager<CustomCompoundFilter>>,
		        CustomCompoundFilter, IDefineFilterForm> createFilterForm)
		    : base(scrText, createFilterForm, null) { }

		/// <summary>
		/// Default location filter function
		/// </summary>
		protected override FactoryLocationFilterType DefaultLocationFilter
			=> FactoryLocationFilterType.Verse;
	}
}
