using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Linguistics;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// Finds any of a list of search strings (words, or patterns with wildcards and affixes) in a
	/// text, through a <see cref="MorphologicalMatcher"/> per search string. The matchers are
	/// kept until <see cref="ClearCaches"/> or until the analyser, the mode or the project's
	/// affixes change.
	/// </summary>
	public abstract class StringMatcherBase : IRenderingMatcher
	{
		private readonly Dictionary<string, MorphologicalMatcher> matchers = new Dictionary<string, MorphologicalMatcher>();

		/// <summary>
		/// The search strings, as the derived class builds them.
		/// </summary>
		protected abstract List<string> SearchStringsInternal { get; }

		/// <summary>
		/// Gets the search strings.
		/// </summary>
		public IEnumerable<string> SearchStrings => SearchStringsInternal;

		/// <summary>
		/// Forgets the matchers built so far.
		/// </summary>
		public virtual void ClearCaches()
		{
			lock (matchers)
				matchers.Clear();
		}

		/// <summary>
		/// True when any search string is found in <paramref name="text"/>.
		/// </summary>
		public bool IsMatch(string text, LexicalAnalyser analyser, ScrText scrText, bool doMorphologicalMatching)
		{
			var phrase = new MorphologicalMatcher.Phrase(text, analyser);
			return SearchStrings.ToList().Any(s => GetMatcher(s, scrText, analyser, doMorphologicalMatching).IsMatch(phrase));
		}

		/// <summary>
		/// Gets the matcher of one search string, building it when it is not cached or no longer
		/// fits the analyser, mode or affixes.
		/// </summary>
		public MorphologicalMatcher GetMatcher(string searchString, ScrText scrText, LexicalAnalyser analyser,
			bool doMorphologicalMatching)
		{
			lock (matchers)
			{
				if (!matchers.TryGetValue(searchString, out MorphologicalMatcher matcher) ||
					matcher.IsDirty(analyser, doMorphologicalMatching))
				{
					matcher = new MorphologicalMatcher(searchString, scrText, analyser, doMorphologicalMatching);
					matchers[searchString] = matcher;
				}
				return matcher;
			}
		}
	}
}
