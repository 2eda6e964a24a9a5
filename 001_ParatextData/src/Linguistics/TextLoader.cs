using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data.Linguistics.Morph;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Makes the catalogs of a corpus (words, phrases, and groups of the word forms of a stem) and
	/// finds a project's morphology: the stems and affixes of its words, cached beside the corpus.
	/// </summary>
	public class TextLoader
	{
		private const string morphologyFileVersion = "1";
		private const int minStemLength = 3;
		private const int maxAffixLength = 6;
		// An affix counts when at least this many stems take it.
		private const int minAffixStems = 3;

		/// <summary>
		/// The folder of the corpus and morphology caches.
		/// </summary>
		public string CorpusCacheBasePath => ScrTextCollection.GlossingDirectory;

		/// <summary>
		/// Makes the catalogs of a corpus of the project: its words, its phrases of 2 to
		/// <paramref name="maxPhraseLength"/> words (none below 2) and, where the morphology groups
		/// word forms, the groups. <paramref name="morphology"/> null means the project's own
		/// (cached, or found from its whole text).
		/// </summary>
		public void LoadText(Corpus corpus, MorphGroup[] morphology, int maxPhraseLength, ScrText scrText,
			out CatalogSet catalogSet, out MorphTypes morphTypes)
		{
			catalogSet = new CatalogSet(corpus);
			new WordItemizer().Itemize(catalogSet);
			Catalog words = catalogSet[typeof(WordItem)];
			if (maxPhraseLength >= 2)
				catalogSet.AddCatalog(CreatePhraseCatalog(words, maxPhraseLength));

			if (morphology == null)
			{
				Corpus projectCorpus = Paratext.CreateCorpus(scrText, CorpusCacheBasePath);
				morphology = LoadMorphology(scrText.Guid, projectCorpus.LastModified, out morphTypes);
				if (morphology == null)
				{
					var projectCatalogs = new CatalogSet(projectCorpus);
					new WordItemizer().Itemize(projectCatalogs);
					morphology = CreateMorphology(projectCorpus, projectCatalogs[typeof(WordItem)], out morphTypes);
				}
			}
			else
			{
				bool prefixes = morphology.Any(g => g.MorphGroupInfls.Any(i => i.InflSet.Infls.Any(f => f is PrefixInfl p && p.Prefix.Length > 0)));
				bool suffixes = morphology.Any(g => g.MorphGroupInfls.Any(i => i.InflSet.Infls.Any(f => f is SuffixInfl s && s.Suffix.Length > 0)));
				morphTypes = prefixes ? (suffixes ? MorphTypes.Affix : MorphTypes.Prefix) : (suffixes ? MorphTypes.Suffix : MorphTypes.None);
			}
			if (morphology.Length > 0)
				catalogSet.AddCatalog(CreateMorphCatalog(words, morphology));
		}

		/// <summary>
		/// The cached morphology of a project, when the cache was written at or after
		/// <paramref name="notBefore"/>; otherwise null (and no type).
		/// </summary>
		public MorphGroup[] LoadMorphology(HexId id, DateTime notBefore, out MorphTypes morphTypes)
		{
			morphTypes = MorphTypes.None;
			string path = MorphologyPath(id);
			if (!File.Exists(path) || File.GetLastWriteTime(path) < notBefore)
				return null;
			try
			{
				using (var reader = new BinaryReader(File.OpenRead(path)))
				{
					if (reader.ReadString() != morphologyFileVersion)
						return null;
					var types = (MorphTypes)reader.ReadInt32();
					var groups = new MorphGroup[reader.ReadInt32()];
					for (int i = 0; i < groups.Length; i++)
					{
						groups[i] = new MorphGroup(new StemRoot(reader.ReadString()));
						int inflCount = reader.ReadInt32();
						for (int j = 0; j < inflCount; j++)
						{
							var infl = new MorphGroupInfl(new InflSet(new PrefixInfl(reader.ReadString()), new SuffixInfl(reader.ReadString())));
							int formCount = reader.ReadInt32();
							for (int k = 0; k < formCount; k++)
								infl.SurfForms.Add(reader.ReadString());
							groups[i].MorphGroupInfls.Add(infl);
						}
					}
					morphTypes = types;
					return groups;
				}
			}
			catch (IOException)
			{
				return null;
			}
		}

		/// <summary>
		/// Finds the morphology of the words of a catalog: where affixes go (by
		/// <see cref="EMMorphAnalyzer"/>), which endings (or beginnings) are affixes because many
		/// stems take them, and the groups of forms of each stem that has at least two. The result
		/// is cached for the corpus's project.
		/// </summary>
		public MorphGroup[] CreateMorphology(Corpus corpus, Catalog wordCatalog, out MorphTypes morphTypes)
		{
			List<string> words = wordCatalog.Entries.Select(e => e.Item.ToString()).Distinct().ToList();
			morphTypes = new EMMorphAnalyzer(words).GuessMorphType();

			// prefix, stem, suffix of each word
			Dictionary<string, string[]> analyses = words.ToDictionary(w => w, w => new[] { "", w, "" });
			if (morphTypes == MorphTypes.Suffix || morphTypes == MorphTypes.Affix)
				SplitStems(analyses, false);
			if (morphTypes == MorphTypes.Prefix || morphTypes == MorphTypes.Affix)
				SplitStems(analyses, true);

			var groups = new List<MorphGroup>();
			foreach (var stemForms in analyses.GroupBy(a => a.Value[1]).Where(g => g.Count() >= 2).OrderBy(g => g.Key, StringComparer.Ordinal))
			{
				var group = new MorphGroup(new StemRoot(stemForms.Key));
				foreach (var inflForms in stemForms.GroupBy(a => (a.Value[0], a.Value[2])))
				{
					var infl = new MorphGroupInfl(new InflSet(new PrefixInfl(inflForms.Key.Item1), new SuffixInfl(inflForms.Key.Item2)));
					infl.SurfForms.AddRange(inflForms.Select(a => a.Key));
					group.MorphGroupInfls.Add(infl);
				}
				groups.Add(group);
			}
			SaveMorphology(corpus.Id, morphTypes, groups);
			return groups.ToArray();
		}

		private string MorphologyPath(HexId id)
		{
			return Path.Combine(CorpusCacheBasePath, id + ".morph");
		}

		private void SaveMorphology(HexId id, MorphTypes morphTypes, List<MorphGroup> groups)
		{
			Directory.CreateDirectory(CorpusCacheBasePath);
			using (var writer = new BinaryWriter(File.Create(MorphologyPath(id))))
			{
				writer.Write(morphologyFileVersion);
				writer.Write((int)morphTypes);
				writer.Write(groups.Count);
				foreach (MorphGroup group in groups)
				{
					writer.Write(group.Root.Stem);
					writer.Write(group.MorphGroupInfls.Count);
					foreach (MorphGroupInfl infl in group.MorphGroupInfls)
					{
						writer.Write(((PrefixInfl)infl.InflSet.Infls[0]).Prefix);
						writer.Write(((SuffixInfl)infl.InflSet.Infls[1]).Suffix);
						writer.Write(infl.SurfForms.Count);
						foreach (string form in infl.SurfForms)
							writer.Write(form);
					}
				}
			}
		}

		/// <summary>
		/// Splits the stems of the analyses into a shorter stem and an affix (a prefix when
		/// <paramref name="prefixes"/>), where that is the best cut of the stem.
		/// </summary>
		private static void SplitStems(Dictionary<string, string[]> analyses, bool prefixes)
		{
			Dictionary<string, (string Stem, string Affix)> cuts = FindCuts(analyses.Values.Select(a => a[1]).Distinct().ToList(), prefixes);
			foreach (string[] analysis in analyses.Values)
			{
				if (cuts.TryGetValue(analysis[1], out var cut))
				{
					analysis[1] = cut.Stem;
					analysis[prefixes ? 0 : 2] = cut.Affix;
				}
			}
		}

		/// <summary>
		/// The best cut of each word that has one. An affix is one that at least three stems take
		/// beside another ending (the bare stem counts as an empty ending); a cut is made at an
		/// affix, or not at all (the whole word as stem), and it scores by how many stems take the
		/// endings its stem has (the stem needs two such endings). The best score wins, then the
		/// longer stem; a word is cut only where that is better than keeping it whole.
		/// </summary>
		private static Dictionary<string, (string Stem, string Affix)> FindCuts(List<string> words, bool prefixes)
		{
			var endings = new Dictionary<string, HashSet<string>>();
			foreach (string word in words)
			{
				foreach (var cut in Cuts(word, prefixes))
				{
					if (!endings.TryGetValue(cut.Stem, out HashSet<string> set))
						endings[cut.Stem] = set = new HashSet<string>();
					set.Add(cut.Affix);
				}
			}
			var stemsOfAffix = new Dictionary<string, int>();
			foreach (HashSet<string> set in endings.Values.Where(s => s.Count >= 2))
			{
				foreach (string affix in set)
					stemsOfAffix[affix] = stemsOfAffix.TryGetValue(affix, out int count) ? count + 1 : 1;
			}
			var affixes = new HashSet<string>(stemsOfAffix.Where(a => a.Value >= minAffixStems).Select(a => a.Key));

			var result = new Dictionary<string, (string Stem, string Affix)>();
			foreach (string word in words)
			{
				int bestScore = 0;
				(string Stem, string Affix)? best = null;
				foreach (var cut in Cuts(word, prefixes))
				{
					if (cut.Affix.Length > 0 && !affixes.Contains(cut.Affix))
						continue;
					var stemEndings = endings[cut.Stem].Where(affixes.Contains).ToList();
					int score = stemEndings.Sum(a => stemsOfAffix[a]);
					if (stemEndings.Count >= 2 && score >= bestScore)
					{
						bestScore = score;
						best = cut;
					}
				}
				if (best != null && best.Value.Affix.Length > 0)
					result[word] = best.Value;
			}
			return result;
		}

		/// <summary>
		/// The cuts of a word into a stem of at least three letters and an affix (possibly empty)
		/// of at most six, from the shortest stem.
		/// </summary>
		private static IEnumerable<(string Stem, string Affix)> Cuts(string word, bool prefixes)
		{
			for (int stemLength = minStemLength; stemLength <= word.Length; stemLength++)
			{
				int affixLength = word.Length - stemLength;
				if (affixLength > maxAffixLength)
					continue;
				yield return prefixes ? (word.Substring(affixLength), word.Substring(0, affixLength)) :
					(word.Substring(0, stemLength), word.Substring(stemLength));
			}
		}

		private static Catalog CreatePhraseCatalog(Catalog words, int maxPhraseLength)
		{
			var catalog = new Catalog(words.Corpus, typeof(PhraseItem));
			for (int verse = 0; verse < words.Corpus.Verses.Count; verse++)
			{
				IReadOnlyList<Instance> wordInstances = words.GetVerseInstances(verse);
				var instances = new List<Instance>();
				for (int first = 0; first < wordInstances.Count; first++)
				{
					for (int length = 2; length <= maxPhraseLength && first + length <= wordInstances.Count; length++)
					{
						var items = new WordItem[length];
						for (int i = 0; i < length; i++)
							items[i] = (WordItem)wordInstances[first + i].Entry.Item;
						Instance last = wordInstances[first + length - 1];
						int start = wordInstances[first].Index;
						instances.Add(new Instance(catalog.GenerateEntry(new PhraseItem(items)), start, last.Index + last.Length - start));
					}
				}
				catalog.AddVerseInstances(verse, instances);
			}
			catalog.Seal();
			return catalog;
		}

		private static Catalog CreateMorphCatalog(Catalog words, MorphGroup[] morphology)
		{
			var groupOfForm = new Dictionary<string, MorphGroup>();
			foreach (MorphGroup group in morphology)
			{
				foreach (MorphGroupInfl infl in group.MorphGroupInfls)
				{
					foreach (string form in infl.SurfForms)
						groupOfForm[form] = group;
				}
			}
			var catalog = new Catalog(words.Corpus, typeof(MorphGroup), words);
			for (int verse = 0; verse < words.Corpus.Verses.Count; verse++)
			{
				var instances = new List<Instance>();
				foreach (Instance wordInstance in words.GetVerseInstances(verse))
				{
					if (groupOfForm.TryGetValue(wordInstance.Entry.Item.ToString(), out MorphGroup group))
						instances.Add(new DerivedInstance(catalog.GenerateEntry(group), wordInstance));
				}
				catalog.AddVerseInstances(verse, instances);
			}
			catalog.Seal();
			return catalog;
		}
	}
}
