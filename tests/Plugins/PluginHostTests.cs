/*
 * Exercises the plug-in host from both sides. Each test builds a fresh temp project, a minimal
 * Host subclass and a plug-in info provider that files plug-in data under the project's folder,
 * then calls the host and PluginUtils.Convert the way a plug-in would. The tests cover plug-in
 * data storage, project listing, USFM reads and lock-guarded writes, keyed XML merging, verse
 * reference and versification conversion, biblical terms and renderings, and scripture selections.
 * A foreign project and a foreign lock are refused with ParatextPluginException, while a foreign
 * verse reference is rebuilt from its packed number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data;
using Paratext.Data.InstallationInfo;
using Paratext.Data.Plugins;
using Paratext.Data.Repository.Mergers;
using Paratext.Data.Terms;
using Paratext.PluginInterfaces;
using SIL.Keyboarding;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Plugins
{
	/// <summary>
	/// The plug-in host as a host application sets it up (its own Host subclass and plug-in info
	/// provider) and as a plug-in calls it.
	/// </summary>
	[Collection("ProjectModel")]
	public sealed class PluginHostTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own temp projects
		/// folder holding TPJ, plus its own host and plug-in object.
		/// </summary>
		private readonly TestProject project = new TestProject();
		private readonly TestHost host = new TestHost();
		private readonly TestPlugin plugin = new TestPlugin();

		public PluginHostTests()
		{
			// Plug-in data is routed to a plugins folder inside the test project's temp folder, so
			// project.Dispose deletes it along with the project.
			PluginUtils.InitializePluginSystem(null, new TestPluginInfoProvider(Path.Combine(project.Folder, "plugins")));
		}

		public void Dispose()
		{
			project.Dispose();
		}

		[Fact]
		public void PluginDataIsStoredReadBackWithItsTimeAndDeleted()
		{
			// Before any write, a missing data item reads as null and its modified time as
			// DateTime.MinValue; after deletion it is back in this same state.
			Assert.Null(host.GetPluginData(plugin, "state"));
			Assert.Equal(DateTime.MinValue, host.GetPluginDataModifiedTime(plugin, "state"));

			// The accepted window runs from two seconds before the write to two seconds after the
			// read, which leaves room for coarse file timestamps.
			DateTime before = DateTime.Now.AddSeconds(-2);
			// With TestPluginInfoProvider this writes plugins/TestPlugin/state.xml under the temp
			// folder, creating the TestPlugin folder first.
			host.PutPluginData(plugin, "state", w => w.Write("<state>1</state>"));
			using (TextReader reader = host.GetPluginData(plugin, "state"))
				Assert.Equal("<state>1</state>", reader.ReadToEnd());
			DateTime modified = host.GetPluginDataModifiedTime(plugin, "state");
			Assert.InRange(modified, before, DateTime.Now.AddSeconds(2));

			host.DeletePluginData(plugin, "state");
			Assert.Null(host.GetPluginData(plugin, "state"));
			Assert.Equal(DateTime.MinValue, host.GetPluginDataModifiedTime(plugin, "state"));
		}

		[Fact]
		public void ProjectsAreListedReadAndAChapterWrittenUnderAPluginsLock()
		{
			// The NotAProject folder has no settings, so TPJ is the only project listed.
			IReadOnlyList<IProject> projects = host.GetAllProjects();
			IProject tpj = Assert.Single(projects);
			Assert.Equal("TPJ", PluginUtils.Convert(tpj).Name);
			// A second listing returns the same wrapper instance, not a new one per call.
			Assert.Same(tpj, host.GetAllProjects().Single());

			IParatextProject paratextProject = (IParatextProject)tpj;
			// GetUSFM(1, 2) returns Genesis chapter 2 alone, from its \c line to the end of the
			// chapter.
			Assert.Equal("\\c 2\r\n\\p\r\n\\v 1 Thus.\r\n", paratextProject.GetUSFM(1, 2));

			// The lock covers Genesis chapter 2 only; the using block ends it before the text is
			// read back.
			using (IWriteLock writeLock = paratextProject.RequestWriteLock(plugin, l => { }, 1, 2))
			{
				paratextProject.PutUSFM(writeLock, "\\c 2\r\n\\p\r\n\\v 1 So it was.\r\n", 1, 2);
				// The lock covers chapter 2 only.
				Assert.ThrowsAny<Exception>(() => paratextProject.PutUSFM(writeLock, "\\c 1\r\n", 1, 1));
			}

			// The new chapter 2 text reads back, and chapter 1 keeps its original verse.
			Assert.Equal("\\c 2\r\n\\p\r\n\\v 1 So it was.\r\n", paratextProject.GetUSFM(1, 2));
			Assert.Contains("\\v 1 In the beginning.", paratextProject.GetUSFM(1, 1));
		}

		[Fact]
		public void ALockIsRefusedOnceDisposedOrWhenNotTheHosts()
		{
			IParatextProject tpj = PluginUtils.Convert(ScrTextCollection.Get("TPJ"));
			// The lock is disposed at once, so the write that follows presents a lock that has
			// already ended.
			IWriteLock writeLock = tpj.RequestWriteLock(plugin, l => { }, 1, 1);
			writeLock.Dispose();

			Assert.Throws<ParatextPluginException>(() => tpj.PutUSFM(writeLock, "\\c 1\r\n", 1, 1));
			// A lock the host never issued is refused the same way, and the chapter text stays as
			// it was.
			Assert.Throws<ParatextPluginException>(() => tpj.PutUSFM(new ForeignLock(), "\\c 1\r\n", 1, 1));
			Assert.Contains("In the beginning", tpj.GetUSFM(1, 1));
		}

		[Fact]
		public void PluginXmlDataIsMergedWithItsKeys()
		{
			// The merge level keys the Item elements under /Items by their id attribute, so items
			// are matched by id rather than by position.
			IDataFileMerger merger = host.GetXmlMerger(new XMLDataMergeInfo(false, new XMLDataMergeLevel("/Items", "@id")));
			const string parent = "<Items><Item id=\"1\">a</Item></Items>";
			string mine = "<Items><Item id=\"1\">a</Item><Item id=\"2\">mine</Item></Items>";
			string theirs = "<Items><Item id=\"1\">changed</Item><Item id=\"3\">theirs</Item></Items>";

			// Merge takes theirs, mine and the common parent. Item 1 changed only in theirs, so
			// that change wins; item 2 exists only in mine and item 3 only in theirs, so both are
			// kept. The items are sorted before comparing, so their order in the output does not
			// matter.
			XElement merged = XElement.Parse(merger.Merge(theirs, mine, parent));

			Assert.Equal(new[] { "1:changed", "2:mine", "3:theirs" },
				merged.Elements("Item").Select(e => e.Attribute("id").Value + ":" + e.Value).OrderBy(s => s));
			// A null merge description is refused rather than producing a merger.
			Assert.Throws<ParatextPluginException>(() => host.GetXmlMerger(null));
		}

		[Fact]
		public void ReferencesAndVersificationsConvertBothWays()
		{
			// The number packs book × 1,000,000 + chapter × 1,000 + verse, so GEN 1:2 gives
			// 1,000,000 + 1,000 + 2 = 1001002.
			VerseRef genesis = new VerseRef("GEN 1:2", ScrVers.English);
			IVerseRef converted = PluginUtils.Convert(genesis);
			Assert.Equal(1001002, converted.BBBCCCVVV);
			Assert.Equal(genesis, PluginUtils.Convert(converted));

			// A plug-in's own reference is rebuilt from its number in its versification.
			IVersification septuagint = host.GetStandardVersification(StandardScrVersType.Septuagint);
			// 19010001 splits into book 19, chapter 10, verse 1, read in the Septuagint
			// versification the host supplied; the result is PSA 10:1 with that versification
			// type.
			VerseRef rebuilt = PluginUtils.Convert(new ForeignVerseRef(19010001, septuagint));
			Assert.Equal("PSA 10:1", rebuilt.ToString());
			Assert.Equal(ScrVersType.Septuagint, rebuilt.Versification.Type);
			// A verse past the end of its chapter is kept.
			Assert.Equal("GEN 1:99", PluginUtils.Convert(new ForeignVerseRef(1001099, septuagint)).ToString());
			// A null reference is refused with ParatextPluginException.
			Assert.Throws<ParatextPluginException>(() => PluginUtils.Convert((IVerseRef)null));

			// Converting a library versification out and back yields the very same ScrVers
			// instance, and the plug-in side reports its standard type.
			Assert.Same(ScrVers.English, PluginUtils.Convert(PluginUtils.Convert(ScrVers.English)));
			Assert.Equal(StandardScrVersType.English, PluginUtils.Convert(ScrVers.English).Type);
			// Unknown is not a standard versification the host can supply, so it is refused.
			Assert.Throws<ParatextPluginException>(() => host.GetStandardVersification(StandardScrVersType.Unknown));
		}

		[Fact]
		public void PluginReferenceToABookOutsideTheCanonIsRefused()
		{
			IVersification english = host.GetStandardVersification(StandardScrVersType.English);

			// By the same packing, 200001001 is book 200, chapter 1, verse 1; a book number
			// outside the canon is refused instead of being converted.
			Assert.Throws<ParatextPluginException>(() => PluginUtils.Convert(new ForeignVerseRef(200001001, english)));
		}

		[Fact]
		public void TermsSelectionsAndForeignObjectsConvert()
		{
			// The first Major term is converted to the library's Term. Its Id equals the term's
			// lemma, and its references, as packed numbers, match the term's occurrences in the
			// same order.
			IBiblicalTerm term = host.GetBiblicalTermList(BiblicalTermListType.Major).First();
			Term inner = PluginUtils.Convert(term);
			Assert.Equal(inner.Id, term.Lemma);
			Assert.Equal(inner.References.Select(r => r.VerseRef.BBBCCCVVV), term.Occurrences.Select(r => r.BBBCCCVVV));
			// Converting the Term back gives a wrapper that equals the original through
			// IEquatable<IBiblicalTerm>.
			Assert.True(((IEquatable<IBiblicalTerm>)term).Equals(PluginUtils.Convert(inner)));

			IReadOnlyProject tpj = host.GetAllProjects().Single();
			// Before any rendering is set the list is empty, even when true allows guesses.
			Assert.Empty(tpj.GetBiblicalTermRenderings(term, true).Renderings);
			// The rendering is set through the library's own TermRenderings for the same project,
			// under its update lock, and is then read through the plug-in interface.
			TermRenderings renderings = TermRenderings.GetTermRenderings(PluginUtils.Convert(tpj));
			using (renderings.UpdateLock())
				renderings.GetRendering(inner.Id).RenderingsEntries = new[] { "dunia" };
			IBiblicalTermRenderings stored = tpj.GetBiblicalTermRenderings(term, false);
			Assert.Equal(new[] { "dunia" }, stored.Renderings);
			// An entered rendering is reported as not a guess.
			Assert.False(stored.IsGuess);
			renderings.CancelChanges();

			// The start position 7 is the length of the context before, "In the ", so it points at
			// "beginning" within "In the beginning.".
			ScriptureSelection selection = new ScriptureSelection(new VerseRef("GEN 1:1", ScrVers.English),
				new VerseRef("GEN 1:2", ScrVers.English), "beginning", 7, "In the ", ".");
			IScriptureTextSelection pluginSelection = PluginUtils.Convert(selection);
			Assert.Equal(1001002, pluginSelection.VerseRefEnd.BBBCCCVVV);
			ScriptureSelection back = PluginUtils.Convert(pluginSelection);
			// The round trip keeps both references, the selected text, the start position and both
			// contexts.
			Assert.Equal(new object[] { selection.VerseRef, selection.EndVerseRef, "beginning", 7, "In the ", "." },
				new object[] { back.VerseRef, back.EndVerseRef, back.SelectedText, back.StartPosition, back.ContextBefore, back.ContextAfter });

			// A project the host did not wrap is refused, and so is null.
			Assert.Throws<ParatextPluginException>(() => PluginUtils.Convert(new ForeignProject()));
			Assert.Throws<ParatextPluginException>(() => PluginUtils.Convert((IReadOnlyProject)null));
		}

		#region Host application and plug-in
		/// <summary>
		/// The host application's side supplies only a name and a version. It returns null or an
		/// empty list for its windows, settings and resource provider, and its window-opening calls
		/// do nothing.
		/// </summary>
		private sealed class TestHost : Host
		{
			protected override IEnhancedResourceProvider EnhancedResourceProvider => null;
			public override IUserSettings UserSettings => null;
			public override IReadOnlyList<IParatextChildState> AllOpenWindows => new IParatextChildState[0];
			public override IReferenceListWindow ReferenceList => null;
			public override IBiblicalTermsWindow BiblicalTermsWindow => null;
			public override string ApplicationName => "Test host";
			public override Version ApplicationVersion => new Version(1, 0);
			public override IParatextChildState ActiveWindowState => null;
			public override void OpenSLTWindowFor(SLTProject project, OpenWindowBehavior behavior, IVerseRef verseRef, int wordToSelect = -1) { }
			public override void SetReferenceForSyncGroup(IVerseRef verseRef, SyncReferenceGroup group) { }
			public override void OpenTextWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, IVerseRef verseRef) { }
			public override void OpenEnhancedResourceWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, IVerseRef verseRef) { }
			public override void OpenDictionaryWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, string dictionaryEntry) { }
		}

		/// <summary>Keeps each plug-in's data in its own folder under a data folder.</summary>
		private sealed class TestPluginInfoProvider : IPluginInfoProvider
		{
			private readonly string dataFolder;

			public TestPluginInfoProvider(string dataFolder)
			{
				this.dataFolder = dataFolder;
			}

			public IEnumerable<string> FoldersWithPlugins => new string[0];

			/// <summary>
			/// The path is &lt;dataFolder&gt;/&lt;key&gt;/&lt;dataIdentifier&gt;.xml. The folder is
			/// created only for writes, so reading data that was never written creates no folders
			/// and finds no file.
			/// </summary>
			public string GetPluginDataFilePath(IPluginObject obj, string dataIdentifier, bool forWrite)
			{
				string folder = Path.Combine(dataFolder, GetPluginUniquePathKey(obj));
				if (forWrite)
					Directory.CreateDirectory(folder);
				return Path.Combine(folder, dataIdentifier + ".xml");
			}

			/// <summary>
			/// The key is the plug-in's type name, so TestPlugin's data lands in a TestPlugin
			/// folder and all instances of one type share it.
			/// </summary>
			public string GetPluginUniquePathKey(IPluginObject obj) => obj.GetType().Name;

			public IPluginObject GetPluginObjectFromAssembly(string assemblyPath) => null;

			public IProjectFileMerger GetMerger(string relativeFilePath) => null;
		}

		/// <summary>
		/// A plug-in with no members; its instance is what the host is given for data and locks.
		/// </summary>
		private sealed class TestPlugin : IPluginObject
		{
		}

		/// <summary>
		/// A project made outside the host, used to check that conversion refuses it.
		/// </summary>
		private sealed class ForeignProject : IReadOnlyProject
		{
			public string GetUSFM(int bookNum, int chapterNum) => "";
			public IBiblicalTermRenderings GetBiblicalTermRenderings(IBiblicalTerm term, bool fallbackToGuesses) => null;
		}

		/// <summary>
		/// A lock the host never issued, used to check that writes refuse it.
		/// </summary>
		private sealed class ForeignLock : IWriteLock
		{
			public void SendNotifications() { }
			public void Dispose() { }
		}

		/// <summary>A plug-in's own reference: only its number and versification are read.</summary>
		private sealed class ForeignVerseRef : IVerseRef
		{
			public ForeignVerseRef(int bbbcccvvv, IVersification versification)
			{
				BBBCCCVVV = bbbcccvvv;
				Versification = versification;
			}

			public int BBBCCCVVV { get; }
			public IVersification Versification { get; }
			/// <summary>
			/// The throwing members make a test fail if conversion reads anything besides the
			/// number and the versification.
			/// </summary>
			public string BookCode => throw new NotImplementedException();
			public int BookNum => throw new NotImplementedException();
			public int ChapterNum => throw new NotImplementedException();
			public int VerseNum => throw new NotImplementedException();
			public bool RepresentsMultipleVerses => false;
			public IReadOnlyList<IVerseRef> AllVerses => throw new NotImplementedException();
			public IVerseRef ChangeVersification(IVersification newVersification) => throw new NotImplementedException();
			public IVerseRef GetPreviousVerse(IProject project) => throw new NotImplementedException();
			public IVerseRef GetNextVerse(IProject project) => throw new NotImplementedException();
			public IVerseRef GetPreviousChapter(IProject project) => throw new NotImplementedException();
			public IVerseRef GetNextChapter(IProject project) => throw new NotImplementedException();
			public IVerseRef GetPreviousBook(IProject project) => throw new NotImplementedException();
			public IVerseRef GetNextBook(IProject project) => throw new NotImplementedException();
			public bool Equals(IVerseRef other) => throw new NotImplementedException();
			public int CompareTo(IVerseRef other) => throw new NotImplementedException();
		}
		#endregion
	}
}
