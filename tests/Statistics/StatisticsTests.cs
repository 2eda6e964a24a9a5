/*
 * Generates a seeded pair of parallel Genesis texts and runs the statistical tools on them:
 * glossing verses and names, corpus caching, saved gloss corrections, and guessing morph type and
 * stem/suffix splits. WriteParallelProjects writes the translation into the test project and a
 * second project SRC beside it, then reinitializes the collection so SRC can be found by name.
 * LoadTranslation turns the opened translation into a catalog set; the glossing tests score it
 * against the source verses that SourceVersesWith picks out. The morphology tests build words from
 * fixed stems and affixes, so the expected split is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Paratext.Data;
using Paratext.Data.Linguistics;
using Paratext.LexicalContracts;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Statistics
{
	/// <summary>
	/// The jobs of the statistical engine on two small parallel projects: a source text (SRC) and
	/// its translation (TPJ), 36 verses of Genesis, where "lion" always meets "simba" and
	/// "father Abraham" always meets "baba Ibrahimu"; the other words fall at random.
	/// </summary>
	[Collection("ProjectModel")]
	public class StatisticsTests
	{
		/// <summary>
		/// Replaces the test project's id in the copied settings, so SRC has a guid of its own.
		/// </summary>
		private const string srcId = "1123456789abcdef0123456789abcdef01234567";
		/// <summary>
		/// Both arrays have 24 entries and are indexed together, so a source filler and its target
		/// filler always appear in the same verses.
		/// </summary>
		private static readonly string[] srcFillers = { "man", "woman", "house", "road", "bread", "field", "city", "stone",
			"tree", "river", "hill", "goat", "sheep", "gate", "wall", "boat", "fish", "sword", "tent", "well", "cloud", "seed",
			"ox", "door" };
		private static readonly string[] trgtFillers = { "mtu", "mke", "nyumba", "njia", "mkate", "shamba", "mji", "jiwe",
			"mti", "mto", "kilima", "mbuzi", "kondoo", "lango", "ukuta", "mashua", "samaki", "upanga", "hema", "kisima",
			"wingu", "mbegu", "ngombe", "mlango" };
		/// <summary>
		/// Verse indexes from 0 to 35; Book puts index 13 at GEN 2:2. RenderingGuesserTests uses
		/// these arrays for its terms.
		/// </summary>
		internal static readonly int[] lionVerses = { 2, 7, 13, 20, 29 };
		internal static readonly int[] abrahamVerses = { 4, 11, 17, 25, 33 };

		/// <summary>A book of Genesis with 12 verses a chapter.</summary>
		private static string Book(IList<string> verses)
		{
			// Index 12 starts "\c 2" and is written as "\v 1".
			var usfm = new StringBuilder("\\id GEN\r\n");
			for (int i = 0; i < verses.Count; i++)
			{
				if (i % 12 == 0)
					usfm.Append("\\c ").Append(i / 12 + 1).Append("\r\n\\p\r\n");
				usfm.Append("\\v ").Append(i % 12 + 1).Append(' ').Append(verses[i]).Append("\r\n");
			}
			return usfm.ToString();
		}

		/// <summary>Writes the parallel texts: GEN of TPJ (the translation) and project SRC.</summary>
		internal static void WriteParallelProjects(TestProject project)
		{
			// A fixed seed gives the same texts on every run, so the assertions on scores and
			// guesses hold each time.
			var rand = new Random(1);
			var src = new List<string>();
			var trgt = new List<string>();
			for (int verse = 0; verse < 36; verse++)
			{
				// Sorts all 24 filler indexes by random keys and takes five, so no filler repeats
				// within a verse.
				List<int> words = Enumerable.Range(0, srcFillers.Length).OrderBy(_ => rand.Next()).Take(5).ToList();
				List<string> srcWords = words.Select(w => srcFillers[w]).ToList();
				List<string> trgtWords = words.Select(w => trgtFillers[w]).ToList();
				if (lionVerses.Contains(verse))
				{
					// The two words go in at different places, and the target is reversed
					// afterwards, so word position does not line them up.
					srcWords.Insert(2, "lion");
					trgtWords.Insert(1, "simba");
				}
				if (abrahamVerses.Contains(verse))
				{
					srcWords.Insert(1, "father Abraham");
					trgtWords.Insert(3, "baba Ibrahimu");
				}
				// Only the source verses start with "The".
				src.Add("The " + string.Join(" ", srcWords) + ".");
				trgtWords.Reverse();
				trgt.Add(string.Join(" ", trgtWords) + ".");
			}
			File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"), Book(trgt));
			string srcDir = Path.Combine(project.Folder, "SRC");
			Directory.CreateDirectory(srcDir);
			// SRC's settings are TPJ's, with the name and id changed.
			File.WriteAllText(Path.Combine(srcDir, "Settings.xml"), File.ReadAllText(Path.Combine(project.Dir, "Settings.xml"))
				.Replace("TPJ", "SRC").Replace(project.Id, srcId));
			File.WriteAllText(Path.Combine(srcDir, "01GENSRC.SFM"), Book(src));
			// Reloads the collection from the folder, so Get("SRC") finds the new project.
			ScrTextCollection.Initialize(project.Folder);
		}

		/// <summary>The references of the source verses that hold the word.</summary>
		private static List<VerseRef> SourceVersesWith(string word)
		{
			Corpus source = Paratext.Data.Linguistics.Paratext.CreateCorpus(ScrTextCollection.Get("SRC"));
			// Splits on spaces and periods, so a word at the end of a verse still matches, and
			// "Abraham" matches inside "father Abraham".
			return source.Verses.Where(v => v.Text.Split(' ', '.').Contains(word)).Select(v => new VerseRef(v.VerseRef, ScrVers.English)).ToList();
		}

		private static CatalogSet LoadTranslation(ScrText scrText)
		{
			new TextLoader().LoadText(Paratext.Data.Linguistics.Paratext.CreateCorpus(scrText), null, 2, scrText,
				out CatalogSet catalogSet, out MorphTypes _);
			return catalogSet;
		}

		[Theory]
		[InlineData(GlossingEngine.Algorithms.Simple)]
		[InlineData(GlossingEngine.Algorithms.Bayes)]
		public void GlossVerses_GivesInEachVerseTheWordThatAlwaysMeetsTheSourceWord(GlossingEngine.Algorithms algorithm)
		{
			using (var project = new TestProject())
			{
				WriteParallelProjects(project);
				CatalogSet catalogSet = LoadTranslation(project.Open());
				var engine = new GlossingEngine(catalogSet, new ReverseScorer(new BetaInvScorer { PhrasePenalty = 0.5 }))
					{ Algorithm = algorithm };

				List<VerseResult> results = engine.GlossVerses(SourceVersesWith("lion"));

				// One result for each of the five lion verses.
				Assert.Equal(lionVerses.Length, results.Count);
				Assert.All(results, r => Assert.Equal("simba", r.Instance.Entry.Item.ToString()));
				// Index and Length mark the chosen word within the verse text.
				Assert.All(results, r => Assert.Equal("simba", r.Verse.Text.Substring(r.Instance.Index, r.Instance.Length)));
				Assert.All(results, r => Assert.True(r.Score > 0.1));
			}
		}

		[Fact]
		public void GlossName_ChoosesAmongWordsOfTheSameVersesTheOneSoundingLikeTheName()
		{
			using (var project = new TestProject())
			{
				WriteParallelProjects(project);
				CatalogSet catalogSet = LoadTranslation(project.Open());

				Item name = NameGlosser.GlossName(catalogSet, new BetaInvScorer { PhrasePenalty = 0.5 }, SourceVersesWith("Abraham"),
					"Abraham", out double score);

				// The item is in lower case; the name is chosen over "baba", which shares the same
				// verses.
				Assert.Equal("ibrahimu", name.ToString());
				Assert.True(score > 1);
			}
		}

		[Fact]
		public void GlossName_OfOneVerse_PrefersTheCapitalizedWordLikeTheName()
		{
			using (var project = new TestProject())
			{
				WriteParallelProjects(project);
				CatalogSet catalogSet = LoadTranslation(project.Open());

				// With a single verse every word of it co-occurs once, so the choice rests on the
				// word looking like the name.
				Item name = NameGlosser.GlossName(catalogSet, new BetaInvScorer(), SourceVersesWith("Abraham").Take(1).ToList(),
					"Abraham", out double _);

				Assert.Equal("ibrahimu", name.ToString());
			}
		}

		[Fact]
		public void CreateCorpus_WritesTheCacheAndReadsItBackUnchangedUntilTheTextChanges()
		{
			using (var project = new TestProject())
			{
				WriteParallelProjects(project);
				ScrText scrText = project.Open();
				string cacheDir = Path.Combine(project.Folder, "cache");

				Corpus built = Paratext.Data.Linguistics.Paratext.CreateCorpus(scrText, cacheDir);
				Corpus cached = Paratext.Data.Linguistics.Paratext.CreateCorpus(scrText, cacheDir);

				Assert.True(File.Exists(Path.Combine(cacheDir, project.Id + ".dat")));
				Assert.Equal(37, built.Verses.Count); // GEN and EXO 1:1
				Assert.Equal("GEN 1:1", built.Verses[0].VerseRef);
				// The second call reads the cache written by the first, with the same time stamp
				// and the same verses, texts and word ranges.
				Assert.Equal(built.LastModified, cached.LastModified);
				Assert.Equal(built.Verses.Select(v => (v.VerseRef, v.Text, string.Join(",", v.WordRanges.Select(r => r.Index + ":" + r.Length)))),
					cached.Verses.Select(v => (v.VerseRef, v.Text, string.Join(",", v.WordRanges.Select(r => r.Index + ":" + r.Length)))));
				Verse first = built.Verses[0];
				Assert.Equal(first.Text.Split(new[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries),
					first.WordRanges.Select(r => r.Substring(first.Text)));
				// The lookup returns the very object at position 5, GEN 1:6.
				Assert.Same(cached.Verses[5], cached.LookupVerse("GEN 1:6"));

				string book = Path.Combine(project.Dir, "01GENTPJ.SFM");
				File.WriteAllText(book, Book(new[] { "Changed text." }));
				// Moving the write time a minute ahead makes the text newer than the cache, which
				// is then rebuilt: one GEN verse plus EXO 1:1 gives 2 verses.
				File.SetLastWriteTime(book, DateTime.Now.AddMinutes(1));
				Corpus rebuilt = Paratext.Data.Linguistics.Paratext.CreateCorpus(project.Open(), cacheDir);

				Assert.Equal("Changed text.", rebuilt.LookupVerse("GEN 1:1").Text.Trim());
				Assert.Equal(2, rebuilt.Verses.Count);
			}
		}

		[Fact]
		public void GlossCorrectionList_IsSavedAndReadBackWithItsItems()
		{
			using (var project = new TestProject())
			{
				// The list is saved under this folder, so it has to exist first.
				Directory.CreateDirectory(ScrTextCollection.GlossingDirectory);
				var corrections = new GlossCorrectionList("en", "sw");
				corrections.Add(new GlossCorrection(new WordItem("lion"), new WordItem("simba"), 0.9));
				corrections.Add(new GlossCorrection(new PhraseItem("father Abraham"), new StemItem("ibrahim"), 1.0));
				corrections.SaveGlossCorrectionList();

				GlossCorrectionList read = GlossCorrectionList.LoadGlossCorrectionList("en", "sw");

				Assert.Equal(new WordItem("simba"), read[new WordItem("lion")].TrgtItem);
				Assert.Equal(0.9, read[new WordItem("lion")].Score);
				Assert.Equal(new StemItem("ibrahim"), read[new PhraseItem("father Abraham")].TrgtItem);
				// The list is looked up by source item, so a target word finds nothing.
				Assert.Null(read[new WordItem("simba")]);
			}
		}

		private static readonly string[] stems = { "bado", "kemu", "lisa", "tonu", "ravi", "mepo", "gatu", "sola", "fina",
			"dure", "hoki", "janu", "polo", "wema", "zuri", "nake", "biro", "cate", "vumo", "yeli" };
		private static readonly string[] affixes = { "mi", "ta", "nko", "le", "sa" };

		[Theory]
		[InlineData(false, MorphTypes.Suffix)]
		[InlineData(true, MorphTypes.Prefix)]
		public void GuessMorphType_TellsWhereTheAffixesOfTheWordsGo(bool prefixes, MorphTypes expected)
		{
			// 20 stems plus 20 × 5 affixed forms gives 120 words.
			IEnumerable<string> words = stems.Concat(stems.SelectMany(s => affixes.Select(a => prefixes ? a + s : s + a)));

			Assert.Equal(expected, new EMMorphAnalyzer(words).GuessMorphType());
		}

		[Fact]
		public void FindGuesses_SplitsTheProjectsWordsIntoStemAndSuffix()
		{
			using (var project = new TestProject())
			{
				List<string> words = stems.Concat(stems.SelectMany(s => affixes.Select(a => s + a))).ToList();
				var verses = new List<string>();
				// Four words a verse gives 30 verses, which Book spreads over three chapters.
				for (int i = 0; i < words.Count; i += 4)
					verses.Add(string.Join(" ", words.Skip(i).Take(4)) + ".");
				File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"), Book(verses));
				ScrText scrText = project.Open();
				LexiconData lexicon = XmlLexicon.Get(scrText);

				Dictionary<string, List<WordAnalysis>> guesses = StatisticalMorphGuesser.FindGuesses(scrText, lexicon, lexicon);

				WordAnalysis analysis = Assert.Single(guesses["kemunko"]);
				Assert.Equal(new[] { (LexemeType.Stem, "kemu"), (LexemeType.Suffix, "nko") },
					analysis.Select(l => (l.Type, l.LexicalForm)));
				Assert.Equal(new[] { (LexemeType.Stem, "kemu") }, guesses["kemu"].Single().Select(l => (l.Type, l.LexicalForm)));
				// One guess for each distinct word: 20 × (5 + 1) = 120.
				Assert.Equal(stems.Length * (affixes.Length + 1), guesses.Count);

				// The morphology is cached: a text edited since (within three weeks) still gets it.
				File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"), Book(new[] { "Other words." }));
				Assert.Equal(guesses.Keys, StatisticalMorphGuesser.FindGuesses(project.Open(), lexicon, lexicon).Keys);
			}
		}
	}
}
