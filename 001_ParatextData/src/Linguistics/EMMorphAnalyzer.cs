// It generates a segmentation of a list of words into stem + prefix or stem + suffix.

using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using PtxUtils;
using PtxUtils.Progress;
using UnicodeHelper;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Finds affix boundaries with an expectation-maximization style loop: each word gets a
	/// probability for every candidate cut, fragments shared by many likely cuts gain weight, and
	/// after ten rounds the best cut per word is kept if its probability exceeds 0.3. Each run
	/// overwrites the working fields below, so calls on one instance must not overlap.
	/// </summary>
	public class EMMorphAnalyzer
	{
		/// <summary>
		/// The fixed seed makes the random starting probabilities, and so the results, repeat for
		/// the same word list.
		/// </summary>
		private readonly Random rand = new Random(0);
		private readonly List<string> words;
		/// <summary>
		/// Candidate cuts keep at least three units of stem and at most six units of affix.
		/// </summary>
		private const int minStemLen = 3;
		private const int maxInflLen = 6;

		private Dictionary<string, Frag> frag1;
		private Dictionary<string, Frag> frag2;
		private string[] ws;
		/// <summary>
		/// pc[j][i] is the probability of candidate cut i of word ws[j]; index i follows the order
		/// the splitter returns, which must stay the same on every call.
		/// </summary>
		private double[][] pc;
		private int nosplit;
		private int processedWords;
		private double suffixRate;
		private double prefixRate;

		private sealed class Analysis
		{
			public string Stem;
			public string Prefix;
			public string Suffix;

			public override string ToString()
			{
                return (Prefix != null? Prefix + "<" : "") + Stem + (Suffix != null ? ">" + Suffix : "");
            }
        }

		private sealed class Split
		{
			public string Item;
			public string Stem;
			public string Infl;
		}

		private class Frag
		{
			public string S;
			public double X;
			public int N;

			public Frag(string s)
			{
				S = s;
			}

			public override string ToString()
			{
				return $"{S}  {X}/{N}";
			}
		}

		public EMMorphAnalyzer(IEnumerable<string> words)
		{
			this.words = new List<string>(words);
		}

		public MorphTypes GuessMorphType()
		{
			var analyses = Analyse();
			if (analyses.Count == 0)
				return MorphTypes.None;
			// Ignores the prefix, so repeats here come from words that differ only at the start;
			// e.g. 10 analyses with 6 distinct stem+suffix forms give 10/6 - 1 ≈ 0.67.
			double affixProb = (double) analyses.Count / analyses.Select(a => a.Stem + a.Suffix).Distinct().Count() - 1;
			// Counts surface forms ignoring the suffix: a high ratio means many words share a start
			// and vary only at the end.
			double stemProb = (double) analyses.Count / analyses.Select(a => a.Prefix + a.Stem).Distinct().Count() - 1;
			if (affixProb > 0.4 && stemProb > 0.4)
				return MorphTypes.Affix;
			if (affixProb > 0.4)
				return MorphTypes.Prefix;
			if (stemProb > 0.4)
				return MorphTypes.Suffix;
			return MorphTypes.None;
		}

		private List<Analysis> Analyse()
		{
			using (IProgressSession progressSession = Progress.Mgr.StartTask(0, 3, Localizer.Str("EMMorphAnalyzer_1", "Pre-analysing morphology")))
			{
				// GetFinalSplits reads the ws and pc left by the latest IterateN, so it must run
				// before the next IterateN replaces them.
				prefixRate = IterateN(10, words, PrefixSplit);
				var prefixFinalSplits = GetFinalSplits(PrefixSplit);
				progressSession.Incr(1);

				suffixRate = IterateN(10, words, SuffixSplit);
				var suffixFinalSplits = GetFinalSplits(SuffixSplit);
				progressSession.Incr(1);

				if (suffixRate < 0.4 && prefixRate < 0.4)
					return words.Select(w => new Analysis { Stem = w }).ToList();
				// The affix type with the higher rate is cut from the full words first; the
				// distinct stems it leaves are then analysed for the other affix type and joined
				// back by stem.
				if (suffixRate > prefixRate)
				{
					// double split, prefixes first
					List<string> words1 = suffixFinalSplits.Select(s => s.Stem).Distinct().ToList();
					prefixRate = IterateN(10, words1, PrefixSplit);
					prefixFinalSplits = GetFinalSplits(PrefixSplit);
					// Keys are the distinct stems fed to the second pass, so each lookup below
					// finds exactly one split.
					var prefSplitDict = prefixFinalSplits.ToDictionary(s => s.Item);
					return suffixFinalSplits.Select(ss => new Analysis { Suffix = ss.Infl, Prefix = prefSplitDict[ss.Stem].Infl, Stem = prefSplitDict[ss.Stem].Stem }).ToList();
				}
				else
				{
					// double split, suffixes first
					List<string> words1 = prefixFinalSplits.Select(s => s.Stem).Distinct().ToList();
					suffixRate = IterateN(10, words1, SuffixSplit);
					suffixFinalSplits = GetFinalSplits(SuffixSplit);
					var suffSplitDict = suffixFinalSplits.ToDictionary(s => s.Item);
					return prefixFinalSplits.Select(ss => new Analysis { Prefix = ss.Infl, Suffix = suffSplitDict[ss.Stem].Infl, Stem = suffSplitDict[ss.Stem].Stem }).ToList();
				}
			}
		}

		private List<Split> GetFinalSplits(Func<string, List<Split>> splitter)
		{
			List<Split> finalSplits = new List<Split>();
			for (int j = 0; j < ws.Length; j++)
			{
				var splits = splitter(ws[j]);
				double max = 0;
				int maxi = -1;
				for (int i = 0; i < splits.Count; i++)
				{
					// Takes the highest probability, the first candidate on ties; maxi == -1 makes
					// the first candidate the starting value even at zero.
					if (pc[j][i] > max || maxi == -1)
					{
						max = pc[j][i];
						maxi = i;
					}
				}
				Split s;
				// Below 0.3, or with no candidates (words shorter than three units), the whole
				// word stays as stem with a null affix; a chosen whole-word candidate instead has
				// affix "".
				if (maxi != -1 && max > 0.3)
					s = splits[maxi];
				else
					s = new Split { Item = ws[j], Stem = ws[j], Infl = null };
				finalSplits.Add(s);
			}

			return finalSplits;
		}

		private static List<Split> SuffixSplit(string s)
		{
			UString us = new UString(s);
			List<Split> splits = new List<Split>(us.Length);
			// i is the stem length, from max(3, L-6) to L; e.g. "walking" gives wal|king,
			// walk|ing, walki|ng, walkin|g and walking with an empty affix.
			for (int i = minStemLen; i <= us.Length; i++)
			{
				if (us.Length - i > maxInflLen)
					continue;
				string stem = i == us.Length ? us.ToString() : us.ToString(0, i);
				string infl = i == us.Length ? "" : us.ToString(i);
				splits.Add(new Split { Item = s, Stem = stem, Infl = infl });
			}

			return splits;
		}

		private static List<Split> PrefixSplit(string s)
		{
			UString us = new UString(s);
			List<Split> splits = new List<Split>(us.Length);
			for (int i = minStemLen; i <= us.Length; i++)
			{
				if (us.Length - i > maxInflLen)
					continue;
				// The stem is the last i units instead, e.g. "unable" gives una|ble, un|able,
				// u|nable and unable with an empty affix.
				string stem = i == us.Length ? us.ToString() : us.ToString(us.Length - i);
				string infl = i == us.Length ? "" : us.ToString(0, us.Length - i);
				splits.Add(new Split { Item = s, Stem = stem, Infl = infl });
			}

			return splits;
		}

		private void InitIterations(List<string> items)
		{
			ws = items.ToArray();
			pc = new double[items.Count][];
			frag1 = new Dictionary<string, Frag>();
			frag2 = new Dictionary<string, Frag>();
		}

		private double IterateN(int n, List<string> items, Func<string, List<Split>> splitter)
		{
			InitIterations(items);
			for (var i = 0; i < n; i++)
				Iterate(splitter);
			// This is the fraction of words still holding a cut, counted at the start of the last
			// iteration before its rescoring; an empty list gives 0/0, which is NaN.
			return ((double) processedWords - nosplit) / processedWords;
		}

		private void Iterate(Func<string, List<Split>> splitter)
		{
			nosplit = 0;
			processedWords = 0;
			for (var j = 0; j < ws.Length; j++)
			{
				var splits = splitter(ws[j]);
				if (pc[j] == null)
				{
					pc[j] = new double[splits.Count];
					for (var i = 0; i < splits.Count; i++)
						pc[j][i] = rand.NextDouble() * 0.6 + 0.2;
				}

				double sum = 0;
				for (var i = 0; i < pc[j].Length; i++)
					sum += pc[j][i];
				// After normalizing, a word's probabilities sum to 1; a row that is all zero stays
				// zero and counts as unsplit.
				if (sum > 0.01)
				{
					for (var i = 0; i < pc[j].Length; i++)
						pc[j][i] /= sum;	// normalize probabilities
				}
				else
				{
					nosplit++;
				}
				processedWords++;
			}

			frag1.Clear();
			frag2.Clear();
			for (var j = 0; j < ws.Length; j++)
			{
				var splits = splitter(ws[j]);

				for (var i = 0; i < splits.Count; i++)
				{
					Split split = splits[i];
					// Cuts below 0.01 add nothing, so a fragment found only in dead cuts drops out
					// of the tallies and every cut using it scores zero below.
					if (pc[j][i] < 0.01)
						continue;

					Frag fragment1;
					if (!frag1.TryGetValue(split.Stem, out fragment1))
					{
						fragment1 = new Frag(split.Stem);
						frag1[split.Stem] = fragment1;
					}

					Frag fragment2;
					if (!frag2.TryGetValue(split.Infl, out fragment2))
					{
						fragment2 = new Frag(split.Infl);
						frag2[split.Infl] = fragment2;
					}

					fragment1.N++;
					fragment1.X += pc[j][i];
					fragment2.N++;
					fragment2.X += pc[j][i];
				}
			}

			for (var j = 0; j < ws.Length; j++)
			{
				var splits = splitter(ws[j]);

				for (var i = 0; i < splits.Count; i++)
				{
					Split split = splits[i];
					Frag fragment1;
					frag1.TryGetValue(split.Stem, out fragment1);
					Frag fragment2;
					frag2.TryGetValue(split.Infl, out fragment2);

					double splitProb = 1.0;
					if (fragment1 != null && fragment2 != null)
					{
						// The score is the stem mean times the affix mean, each damped by N + 1;
						// e.g. stem X=2, N=4 gives 0.4 and affix X=15, N=30 gives about 0.48, so
						// 0.19.
						splitProb *= fragment1.X / (fragment1.N + 1);
						splitProb *= fragment2.X / (fragment2.N + 1);
						// The example above passes since 4*30 = 120 is at least 100, but a stem
						// counted once, or an affix in fewer than five cuts, scores zero.
						if (fragment1.N < 2 || fragment2.N < 5 || fragment1.N * fragment2.N < 100)
							splitProb = 0;
						if (splitProb < 0.01)
							splitProb = 0;
					}
					else
					{
						splitProb = 0;
					}

					pc[j][i] = splitProb;
				}
			}
		}
	}
}
