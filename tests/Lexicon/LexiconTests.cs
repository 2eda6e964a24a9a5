/*
 * Works through the lexicon area on a test project: the file lexicon with its homographs, senses
 * and glosses, word analyses, lexicon plug-ins, interlinear data and setups, ruby glosses, the
 * hyphenation list, and morphological search. Most tests change data through the project object
 * from ScrTextCollection. They then call Flush to write the named files, open the project again
 * through TestProject, and check what was read back from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Interlinear;
using Paratext.Data.Linguistics;
using Paratext.Data.Ruby;
using Paratext.Data.TextBoundaries;
using Paratext.LexicalContracts;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Lexicon
{
	/// <summary>
	/// The jobs of the lexicon area on the test project: the project lexicon, lexicon plug-ins,
	/// interlinear data, ruby glosses, the hyphenation list and morphological search.
	/// </summary>
	[Collection("ProjectModel")]
	public class LexiconTests
	{
		/// <summary>Writes the project's pending changes of a file by asking for its write lock.</summary>
		private static void Flush(ScrText scrText, params string[] relPaths)
		{
			// Obtaining and at once releasing the write lock of each file writes its pending
			// changes, as the summary states.
			foreach (string relPath in relPaths)
				WriteLockManager.Default.ObtainLock(WriteScope.ProjectFile(scrText, relPath), "test").Release();
			// Clearing the cache makes a project opened later read the files from disk instead of
			// reusing loaded objects.
			PersistedProjectFile.ClearCacheForProject(scrText);
		}

		[Fact]
		public void LexemeWithSenseAndGlossIsFoundSavedAndReadBack()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				LexiconV2 lexicon = LexiconManager.GetFileLexicon(scrText);
				// The id joins the lexeme type and the form, and the homograph number is 0 while
				// the form has only one lexeme.
				Lexeme run = lexicon.CreateLexeme(LexemeType.Stem, "run");
				var added = new List<string>();
				// The handler is attached before AddGloss, and it receives exactly one event with
				// the gloss text.
				lexicon.LexiconGlossAdded += (s, e) => added.Add(e.Gloss.Text);
				run.AddSense().AddGloss("en", "move fast");
				Assert.Equal(new[] { "move fast" }, added);
				Assert.Equal("Stem:run", run.Id);
				Assert.Equal(0, run.HomographNumber);

				// A second lexeme with the same type and form gets the suffix ":2", and the first
				// then reports homograph number 1.
				Lexeme run2 = lexicon.CreateLexeme(LexemeType.Stem, "run");
				run2.AddSense().AddGloss("en", "manage");
				Assert.Equal("Stem:run:2", run2.Id);
				Assert.Equal(1, lexicon["Stem:run"].HomographNumber);
				Assert.Null(lexicon["Stem:walk"]);

				var data = (LexiconData)lexicon;
				// The analysis pairs the stem with a suffix lexeme that is created here and never
				// given a sense.
				data.AddWordAnalysis(data.CreateWordAnalysis("running", new[] { run, lexicon.CreateLexeme(LexemeType.Suffix, "ning") }));

				Flush(scrText, "Lexicon.xml");
				LexiconData read = XmlLexicon.Get(project.Open());
				Assert.NotSame(data, read);
				// Suffix:ning is not among the lexemes read back, while the analysis still shows
				// it as "-ning".
				Assert.Equal(new[] { "Stem:run", "Stem:run:2" }, read.Lexemes.Select(l => l.Id).OrderBy(id => id));
				LexiconSense sense = read["Stem:run:2"].Senses.Single();
				Assert.Equal("manage", sense.Glosses.Single().Text);
				Assert.Equal("-ning", read.GetWordAnalyses("running").Single()[1].DisplayString);
				// The closest match for "run" is the first homograph, Stem:run.
				Assert.Equal("Stem:run", read.FindClosestMatchingLexeme("run").Id);
			}
		}

		[Fact]
		public void EveryHomographOfAFormIsFound()
		{
			using (var project = new TestProject())
			{
				LexiconV2 lexicon = LexiconManager.GetFileLexicon(ScrTextCollection.Get("TPJ"));
				lexicon.CreateLexeme(LexemeType.Stem, "bank").AddSense();
				lexicon.CreateLexeme(LexemeType.Stem, "bank").AddSense();
				// Both lexemes of the form are returned, in order of creation, and no third one is
				// created.
				Assert.Equal(new[] { "Stem:bank", "Stem:bank:2" },
					lexicon.FindOrCreateHomographs(LexemeType.Stem, "bank").Select(l => l.Id));
			}
		}

		[Fact]
		public void WordAnalysesMoveFromLexiconToTheirFileAndAreReadBack()
		{
			using (var project = new TestProject())
			{
				// The collection's own project object: files of other objects drop out of the cache on changes.
				ScrText scrText = ScrTextCollection.Get("TPJ");
				LexiconData lexicon = XmlLexicon.Get(scrText);
				Lexeme walk = lexicon.CreateLexeme(LexemeType.Stem, "walk");
				walk.AddSense();
				Lexeme ed = lexicon.CreateLexeme(LexemeType.Suffix, "ed");
				ed.AddSense();
				lexicon.AddWordAnalysis(lexicon.CreateWordAnalysis("walked", new[] { walk, ed }));

				WordAnalyses analyses = WordAnalysesManager.Get(scrText);
				// Once WordAnalysesManager.Get has been called, the analysis added to the lexicon
				// is no longer there, and the analyses object lists it instead.
				Assert.Empty(lexicon.WordAnalyses);
				analyses.AddWordAnalysis(analyses.CreateWordAnalysis("walked", new[] { walk }));
				// The moved analysis comes first and the one added to the analyses object second,
				// each shown as its lexeme ids joined by spaces.
				Assert.Equal(new[] { "Stem:walk Suffix:ed", "Stem:walk" },
					analyses.GetWordAnalyses("walked").Select(a => string.Join(" ", a.Select(l => l.Id))));

				// Both files are flushed, because the lexicon and the analyses are stored
				// separately.
				Flush(scrText, "Lexicon.xml", WordAnalysesFile.fileName);
				ScrText again = project.Open();
				LexiconData readLexicon = XmlLexicon.Get(again);
				Assert.Empty(readLexicon.WordAnalyses);
				// The analyses file is read with the reloaded lexicon, which it uses to resolve
				// lexeme ids.
				WordAnalysesFile read = WordAnalysesFile.Get(again, readLexicon);
				Assert.Equal(2, read.GetWordAnalyses("walked").Count());

				// An analysis whose lexeme is no longer in the lexicon is dropped.
				readLexicon.RemoveLexeme(readLexicon["Suffix:ed"]);
				Assert.Equal("Stem:walk", read.GetWordAnalyses("walked").Single().Single().Id);
			}
		}

		[Fact]
		public void CleanLexiconOrdersEntriesAndKeepsThem()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				LexiconData lexicon = XmlLexicon.Get(scrText);
				lexicon.CreateLexeme(LexemeType.Word, "zeta").AddSense();
				lexicon.CreateLexeme(LexemeType.Word, "alpha").AddSense();
				Flush(scrText, "Lexicon.xml");

				// CleanLexicon works on the raw file bytes and returns new bytes. The project is
				// passed as well.
				byte[] cleaned = XmlLexicon.CleanLexicon(File.ReadAllBytes(Path.Combine(project.Dir, "Lexicon.xml")), scrText);
				string xml = System.Text.Encoding.UTF8.GetString(cleaned);
				// "alpha" was created after "zeta" but comes first in the cleaned XML, so entries
				// are put in order.
				Assert.True(xml.IndexOf("alpha", StringComparison.Ordinal) < xml.IndexOf("zeta", StringComparison.Ordinal));
				// Both entries are still there after cleaning.
				Assert.Equal(2, global::PtxUtils.Memento.GetXml<LexiconData>(cleaned).Entries.Count);
			}
		}

		/// <summary>A caller's plug-in manager that hands in its plug-in for application "TestApp".</summary>
		private sealed class CallerPluginManager : LexiconPluginManager
		{
			public readonly CallerPlugin Plugin = new CallerPlugin();

			/// <summary>
			/// Instead of loading installed plug-ins, the manager fills its protected tables
			/// directly with one version-1 plug-in under the application type "TestApp".
			/// </summary>
			protected override void InitializeWrapper()
			{
				// "TestApp" is the prefix that the AssociatedLexicalProject setting uses below, in
				// the form "TestApp:projectId".
				lexiconPlugins["TestApp"] = Plugin;
				lexiconPluginInfos.Add(new LexiconPluginInfo("TestApp", "Test application"));
			}
		}

		private sealed class CallerPlugin : LexiconPlugin
		{
			/// <summary>
			/// Each validation and lexicon call is recorded in order, so the test can check which
			/// calls were made.
			/// </summary>
			public readonly List<string> Requests = new List<string>();

			public bool ChooseLexicalProject(out string projectId)
			{
				projectId = null;
				return false;
			}

			public LexicalProjectValidationResult ValidateLexicalProject(string projectId, string langId)
			{
				Requests.Add("validate " + projectId);
				return LexicalProjectValidationResult.Valid;
			}

			public Paratext.LexicalContracts.Lexicon GetLexicon(string scrTextName, string projectId, string langId)
			{
				Requests.Add("lexicon " + scrTextName + " " + projectId);
				// GetLexicon returns null, yet GetAssociatedLexicon below still returns a lexicon.
				return null;
			}

			public WordAnalyses GetWordAnalyses(string scrTextName, string projectId, string langId) => null;

			public void Dispose()
			{
			}
		}

		[Fact]
		public void PluginOfCallerIsFoundByApplicationTypeAndUnknownTypeIsNot()
		{
			// Default is global, so it is replaced only inside try and restored in finally, even
			// when an assertion fails.
			LexiconPluginManager before = LexiconPluginManager.Default;
			var manager = new CallerPluginManager();
			LexiconPluginManager.Default = manager;
			try
			{
				// TryGetLexiconPluginV2 finds this plug-in even though it was registered only in
				// the version-1 table.
				Assert.True(manager.TryGetLexiconPluginV2("TestApp", out LexiconPluginV2 plugin));
				Assert.NotNull(plugin);
				Assert.False(manager.TryGetLexiconPluginV2("Other", out _));
				// GetLexiconPluginV2 throws ArgumentException for an unknown type, where the Try
				// form returns false.
				Assert.Throws<ArgumentException>(() => manager.GetLexiconPluginV2("Other"));
				Assert.Equal("Test application", manager.LexiconPluginInfos.Single().DisplayName);

				using (var project = new TestProject())
				{
					ScrText scrText = ScrTextCollection.Get("TPJ");
					string projectId = "P" + Guid.NewGuid().ToString("N");
					scrText.Settings.SetSetting("AssociatedLexicalProject", "TestApp:" + projectId);
					Assert.NotNull(LexiconManager.GetAssociatedLexicon(scrText));
					Assert.True(LexiconManager.IsAvailableDB(scrText.Settings.AssociatedLexicalProject, "en"));
					// GetAssociatedLexicon and IsAvailableDB together lead to these three requests
					// in this order, each carrying the project id from the setting.
					Assert.Equal(new[] { "validate " + projectId, "lexicon TPJ " + projectId, "validate " + projectId }, manager.Plugin.Requests);

					scrText.Settings.SetSetting("AssociatedLexicalProject", "Other:" + projectId);
					// An application type with no plug-in gives null, and so does a setting
					// cleared to null.
					Assert.Null(LexiconManager.GetAssociatedLexicon(scrText));
					scrText.Settings.SetSetting("AssociatedLexicalProject", null);
					Assert.Null(LexiconManager.GetAssociatedLexicon(scrText));
				}
			}
			finally
			{
				LexiconPluginManager.Default = before;
			}
		}

		/// <summary>A caller's plug-in manager with a version-1 plug-in for "TestApp" and a version-2 one for "NewApp".</summary>
		private sealed class CallerPluginManagerV2 : LexiconPluginManager
		{
			public readonly CallerPluginV2 Plugin = new CallerPluginV2();

			protected override void InitializeWrapper()
			{
				// The two tables are filled separately: "TestApp" is a version-1 plug-in and
				// "NewApp" a version-2 one.
				lexiconPlugins["TestApp"] = new CallerPlugin();
				lexiconPluginInfos.Add(new LexiconPluginInfo("TestApp", "Test application"));
				lexiconPluginsV2["NewApp"] = Plugin;
				lexiconPluginInfosV2.Add(new LexiconPluginInfo("NewApp", "New application"));
			}
		}

		private sealed class CallerPluginV2 : LexiconPluginV2
		{
			public bool ChooseLexicalProject(out string projectId)
			{
				projectId = null;
				return false;
			}

			public LexicalProjectValidationResult ValidateLexicalProject(string projectId, string langId) => LexicalProjectValidationResult.Valid;

			public LexiconV2 GetLexicon(string scrTextName, string projectId, string langId) => null;

			public WordAnalysesV2 GetWordAnalyses(string scrTextName, string projectId, string langId) => null;

			public void Dispose()
			{
			}
		}

		[Fact]
		public void VersionTwoPluginOfCallerIsFoundAndListedWithVersionOne()
		{
			var manager = new CallerPluginManagerV2();
			Assert.True(manager.TryGetLexiconPluginV2("NewApp", out LexiconPluginV2 plugin));
			// A version-2 plug-in is returned as the same instance that was registered.
			Assert.Same(manager.Plugin, plugin);
			// The info lists of both versions are combined, which gives two names.
			Assert.Equal(new[] { "New application", "Test application" },
				manager.LexiconPluginInfos.Select(i => i.DisplayName).OrderBy(n => n));
		}

		[Fact]
		public void InterlinearVerseDataIsSavedPerBookAndReadBack()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				// Book 1, chapter 1, verse 1 is GEN 1:1 in the project's own versification.
				var verse = new VerseRef(1, 1, 1, scrText.Settings.Versification);
				InterlinearDataFile file = InterlinearDataFile.Get(scrText, "en", "GEN");
				// The hash is computed from the verse text and is kept so that it can be compared
				// after reading back.
				var data = new VerseData { Hash = VerseData.ComputeHash("\\v 1 In the beginning.") };
				data.Clusters.Add(new ClusterData
				{
					TextRange = new StringRange(3, 9),
					Lexemes = new List<LexemeData> { new LexemeData { LexemeId = "Word:beginning", SenseId = "abc" } }
				});
				// SetVerseData only records the data in memory, and Save writes it to a file per
				// language and book.
				file.SetVerseData(verse, data);
				file.Save();
				Assert.True(File.Exists(Path.Combine(project.Dir, "Interlinear_en", "Interlinear_en_GEN.xml")));

				// The cache is cleared so that the file is parsed again instead of returning the
				// same object.
				PersistedProjectFile.ClearCacheForProject(scrText);
				InterlinearDataFile read = InterlinearDataFile.Get(project.Open(), "en", "GEN");
				KeyValuePair<VerseRef, VerseData> stored = read.GetAllVerseData().Single();
				Assert.Equal("GEN 1:1", stored.Key.ToString());
				ClusterData cluster = stored.Value.Clusters.Single();
				Assert.Equal(new StringRange(3, 9), cluster.TextRange);
				Assert.Equal("abc", cluster.Lexemes.Single().SenseId);
				Assert.Equal(data.Hash, stored.Value.Hash);
				// A book with no saved data gives an empty result, not an error.
				Assert.Empty(InterlinearDataFile.Get(scrText, "en", "EXO").GetAllVerseData());
			}
		}

		[Fact]
		public void InterlinearMergeReplacesOverlappingClusterWithGlossedOne()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				var verse = new VerseRef(1, 1, 1, scrText.Settings.Versification);
				LexiconData lexicon = XmlLexicon.Get(scrText);
				// The lexicon entry gets a sense with an "en" gloss, and that sense's id marks the
				// incoming cluster as glossed.
				lexicon.CreateLexeme(LexemeType.Word, "In").AddSense().AddGloss("en", "in");
				string senseId = lexicon["Word:In"].Senses.Single().Id;

				InterlinearDataFile mine = InterlinearDataFile.Get(scrText, "en", "GEN");
				var mineData = new VerseData();
				// The phrase cluster covers the text from index 0 for 6 characters, and the word
				// cluster starts at index 7 for 9.
				mineData.Clusters.Add(Cluster(0, 6, "Phrase:In the", null));
				mineData.Clusters.Add(Cluster(7, 9, "Word:beginning", null));
				mine.SetVerseData(verse, mineData);
				InterlinearDataFile theirs = InterlinearDataFile.Get(scrText, "fr", "GEN");
				var theirData = new VerseData();
				// The incoming cluster covers index 0 for 2 characters, inside the phrase cluster,
				// and has the glossed sense.
				theirData.Clusters.Add(Cluster(0, 2, "Word:In", senseId));
				theirs.SetVerseData(verse, theirData);

				// After the merge, the glossed Word:In replaces the phrase it overlaps, and
				// Word:beginning, which it does not overlap, is kept.
				mine.MergeWith(theirs, lexicon);
				Assert.Equal(new[] { "Word:In", "Word:beginning" },
					mine.GetVerseData(verse).Clusters.Select(c => c.Lexemes.Single().LexemeId));
			}
		}

		/// <summary>
		/// Builds a cluster with one lexeme over the given start index and length. The sense id may
		/// be null.
		/// </summary>
		private static ClusterData Cluster(int index, int length, string lexemeId, string senseId)
		{
			return new ClusterData
			{
				TextRange = new StringRange(index, length),
				Lexemes = new List<LexemeData> { new LexemeData { LexemeId = lexemeId, SenseId = senseId } }
			};
		}

		[Fact]
		public void InterlinearSetupIsAddedUpdatedAndRemovedAndReadBack()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				var setups = new InterlinearSetups(scrText);
				setups.AddSetup(new InterlinearSetup(InterlinearType.Glossing)
					{ LanguageId = "en", FontName = "Arial", FontSize = 14, MdlScrTextName = "TPJ", MdlScrTextId = scrText.Guid });
				// A second setup for "en", with a different type, is added after the Glossing one.
				setups.AddSetup(new InterlinearSetup(InterlinearType.BackTranslation) { LanguageId = "en" });
				setups.AddSetup(new InterlinearSetup(InterlinearType.Glossing) { LanguageId = "fr" });
				Flush(scrText, InterlinearSetups.fileName);

				var read = new InterlinearSetups(project.Open());
				// Only two setups come back. For "en" it is the first one added, as the Glossing
				// type and font size 14 below show.
				Assert.Equal(new[] { "en", "fr" }, read.DefinedInterlinears.Select(s => s.LanguageId));
				InterlinearSetup en = read.FindByLanguage("en");
				Assert.Equal(InterlinearType.Glossing, en.Type);
				Assert.Equal(14, en.FontSize);
				// The "en" setup names a model project and counts as complete, while "fr" names no
				// model and its model setup is not complete.
				Assert.True(en.SetupComplete);
				Assert.False(read.FindByLanguage("fr").ModelSetupComplete);

				// UpdateSetup replaces the setup as a whole, so the result has another type and
				// another language.
				read.UpdateSetup(en, new InterlinearSetup(InterlinearType.Adaptation) { LanguageId = "de" });
				read.RemoveSetup(read.FindByLanguage("fr"));
				// The flush goes through read.ScrText, the project that this setups object was
				// loaded from.
				Flush(read.ScrText, InterlinearSetups.fileName);
				InterlinearSetup de = new InterlinearSetups(project.Open()).DefinedInterlinears.Single();
				Assert.Equal("de", de.LanguageId);
				Assert.Equal(InterlinearType.Adaptation, de.Type);
			}
		}

		[Fact]
		public void OldInterlinearSettingsBecomeSetupsOncePerUser()
		{
			using (var project = new TestProject())
			{
				string model = Path.Combine(project.Folder, "MDL");
				Directory.CreateDirectory(model);
				// A second project named MDL is written with a language code in the
				// colon-separated form, and the collection is then re-initialized so that
				// Get("MDL") finds it.
				File.WriteAllText(Path.Combine(model, "Settings.xml"), "<ScriptureText><Name>MDL</Name><Guid>" + new string('a', 40) +
					"</Guid><LanguageIsoCode>grc:::</LanguageIsoCode><TranslationInfo>Standard::</TranslationInfo></ScriptureText>");
				ScrTextCollection.Initialize(project.Folder);
				ScrText scrText = ScrTextCollection.Get("TPJ");
				// Keys of the form InterlinearRelatedLanguages.<project> and
				// InterlinearExportOnApprove.<project> hold the values that are converted. "GONE"
				// names no project, and no setup results from it.
				scrText.Settings.SetSetting("InterlinearRelatedLanguages.MDL", "true");
				scrText.Settings.SetSetting("InterlinearExportOnApprove.MDL", "False");
				scrText.Settings.SetSetting("InterlinearRelatedLanguages.GONE", "True");

				var setups = new InterlinearSetups(scrText);
				// The setup is built from those keys on load: language grc from the model's
				// "grc:::" code, type Glossing, and flags from the two values ("true" and
				// "False").
				InterlinearSetup grc = setups.DefinedInterlinears.Single();
				Assert.Equal("grc", grc.LanguageId);
				Assert.Equal(InterlinearType.Glossing, grc.Type);
				Assert.Equal(ScrTextCollection.Get("MDL").Guid, grc.MdlScrTextId);
				Assert.True(grc.RelatedLanguages);
				Assert.False(grc.ExportOnApprove);
				Assert.True(InterlinearSetups.FindByModelProject(project.Open(), grc.MdlScrTextId) != null);

				setups.RemoveSetup(grc);
				Flush(scrText, InterlinearSetups.fileName);
				// After the setup is removed and saved, a fresh load has none, so the keys that
				// remain in the settings are not converted a second time.
				Assert.Empty(new InterlinearSetups(project.Open()).DefinedInterlinears);
			}
		}

		[Fact]
		public void RubyMeaningsAreCountedInTextAndGiveGlossLine()
		{
			using (var project = new TestProject())
			{
				// The same base text carries one meaning twice in verse 1 and another meaning once
				// in verse 2.
				File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"), "\\id GEN\r\n\\c 1\r\n\\p\r\n" +
					"\\v 1 \\rb 漢字|gloss=\"かん:じ\"\\rb*は\\rb 漢字|gloss=\"かん:じ\"\\rb*。\r\n\\v 2 \\rb 漢字|gloss=\"おとこ:\"\\rb*\r\n");
				ScrText scrText = ScrTextCollection.Get("TPJ");
				RubyGlossing ruby = RubyGlossing.Get(scrText);
				ruby.AddMeaning("漢字", "おとこ:");
				ruby.AddMeaning("漢字", "かん:じ");
				ruby.AddMeaning("漢字", "から:");
				Assert.Equal(3, ruby.MeaningCount("漢字"));
				// Meanings are indexed from 0 in the order added, so index 1 is the second one
				// added.
				Assert.Equal("かん:じ", ruby.SelectMeaning("漢字", 1).Text);
				// Deleting index 2 removes the third meaning, which never occurs in the text.
				ruby.DeleteMeaning("漢字", 2);

				// RecalculateCounts reads occurrences from the book text: 2 for the meaning in
				// verse 1 and 1 for the one in verse 2.
				ruby.RecalculateCounts(false);
				Assert.Equal(2, ruby.GetOccursCount("漢字", "かん:じ"));
				Assert.Equal(1, ruby.GetOccursCount("漢字", "おとこ:"));
				// Meanings are listed from the highest count down.
				Assert.Equal(new[] { "かん:じ", "おとこ:" }, ruby.GetMeaningsByCount("漢字").Select(m => m.Meaning.Text));
				// The base text receives its known meaning, and the single following character,
				// which has no meaning, adds an empty slot after ":".
				Assert.Equal("かん:じ:", ruby.GuessGloss("漢字は"));
				// The second occurrence starts at offset 3, after the two base characters and one
				// other.
				Assert.Equal(new[] { 0, 3 }, ruby.FindRubyLocationsInText("漢字は漢字").Select(l => l.Offset));
			}
		}

		[Fact]
		public void GlossGuessKeepsASlotForABaseTextNeverGlossed()
		{
			using (var project = new TestProject())
			{
				RubyGlossing ruby = RubyGlossing.Get(ScrTextCollection.Get("TPJ"));
				ruby.AddMeaning("天地", "てん:ち");
				ruby.SetMeaningStatus("神", MeaningStatusType.NeverGloss);
				// The never-glossed character and the character after it each get an empty slot,
				// so the guess starts with "::" before the known meaning.
				Assert.Equal("::てん:ち", ruby.GuessGloss("神と天地"));
			}
		}

		[Fact]
		public void HyphenationListIsReadChangedWrittenAndReadBack()
		{
			using (var project = new TestProject())
			{
				// In the file, "~" marks soft hyphens and a leading "*" marks an entry that is not
				// a guess. "Hea~ven" has upper case, and "hea~ve~n" is a second entry for the same
				// word.
				File.WriteAllText(Path.Combine(project.Dir, Hyphenation.fileName), "#Hyphenated Word List\r\n" +
					"SoftHyphen = \"~\"\r\nSoftHyphenOut = \"|\"\r\nHyphenatedMarkers = \"p  q\"\r\n" +
					"*be~gin~ning\r\nHea~ven\r\nhea~ve~n\r\n*ea~rth\r\n");
				ScrText scrText = ScrTextCollection.Get("TPJ");
				Hyphenation hyphenation = Hyphenation.Get(scrText);
				Assert.Equal('|', hyphenation.SoftHyphenOut);
				Assert.Equal(new[] { "p", "q" }, hyphenation.HyphenatedMarkers);
				Assert.True(hyphenation.HadUppperCase);
				Assert.True(hyphenation.HadRedundancy);
				// Entries are keyed in lower case, and the redundant "heaven" keeps the first
				// hyphenation read, "hea=ven".
				Assert.Equal(new[] { "beginning", "earth", "heaven" }, hyphenation.Entries.Keys.OrderBy(k => k));
				Assert.False(hyphenation.Entries["beginning"].Guess);
				// In memory the hyphenation is written with "=" whatever SoftHyphen the file sets.
				Assert.Equal("be=gin=ning", hyphenation.Entries["beginning"].Hyphenation);
				Assert.True(hyphenation.Entries["heaven"].Guess);
				Assert.Equal("hea=ven", hyphenation.Entries["heaven"].Hyphenation);

				// The entries are changed inside the lock from UpdateLock, which is released
				// before Save.
				using (hyphenation.UpdateLock())
				{
					hyphenation.Entries["heaven"] = new HyphenationDataEntry("heaven", "heav=en", false);
					hyphenation.Entries.Remove("earth");
				}
				hyphenation.Save();
				string written = File.ReadAllText(Path.Combine(project.Dir, Hyphenation.fileName));
				// A non-guess is written with "*", and the hyphen goes back to "~".
				Assert.Contains("*heav~en\r\n", written);

				PersistedProjectFile.ClearCacheForProject(scrText);
				Hyphenation read = Hyphenation.Get(project.Open());
				Assert.Equal(new[] { "beginning", "heaven" }, read.Entries.Keys.OrderBy(k => k));
				Assert.False(read.Entries["heaven"].Guess);
				// The rewritten file has only lower-case entries, so the flag is false after
				// reading it back.
				Assert.False(read.HadUppperCase);
			}
		}

		[Fact]
		public void EmptyHyphenatedMarkersSettingIsNoWord()
		{
			// Empty quotes give an empty value and add no word entry. Only "water" is an entry.
			HyphenationData data = HyphenationData.Read("HyphenatedMarkers = \"\"\r\nwa=ter\r\n");
			Assert.Equal(new[] { "water" }, data.Entries.Keys);
			Assert.Equal("", data.HyphenatedMarkers);
		}

		[Fact]
		public void MorphologicalSearchWithWildcardsAndAffixesMatchesAndReplaces()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				// The affixes come from project settings that the matcher reads, not from its
				// constructor arguments.
				scrText.Settings.SetSetting("WordSuffixes", "ed ing");
				scrText.Settings.SetSetting("WordPrefixes", "re");
				const string text = "The dog walked; they rewalk, walking to the big brown dog.";
				var phrase = new MorphologicalMatcher.Phrase(text, null);

				// With the last argument true, "walk" also matches words with a listed prefix or
				// suffix. With false, none of the words in the text matches.
				var affix = new MorphologicalMatcher("walk", scrText, null, true);
				Assert.True(affix.IsMatch(phrase));
				Assert.Equal(new[] { "walked", "rewalk", "walking" }, affix.GetMatches(phrase).Select(r => r.Substring(text)));
				Assert.Empty(new MorphologicalMatcher("walk", scrText, null, false).GetMatches(phrase));

				// Inside a word, "*" stands for any characters: "w*d" matches "walked" but not
				// "dog".
				var star = new MorphologicalMatcher("w*d", scrText, null, false);
				Assert.Equal(new[] { "walked" }, star.GetMatches(phrase).Select(r => r.Substring(text)));

				// "**" spans any words between "walking" and "dog".
				var words = new MorphologicalMatcher("walking ** dog", scrText, null, false);
				Assert.Equal(new[] { "walking to the big brown dog" },
					words.GetMatches(phrase).Select(r => r.Substring(text)));
				// Each match is replaced by the callback's return value, and the rest of the text
				// is left as it was.
				Assert.Equal("The dog WALKED; they REWALK, WALKING to the big brown dog.",
					affix.ReplaceMatch(phrase, (result, match, index) => match.ToUpperInvariant()));

				// IsDirty turns true once the affix settings change after the matcher was built.
				Assert.False(affix.IsDirty(null, true));
				scrText.Settings.SetSetting("WordSuffixes", "s");
				Assert.True(affix.IsDirty(null, true));
			}
		}
	}
}
