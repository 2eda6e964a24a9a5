/*
 * Checks that project files are recognized from their relative paths, and that the merger each
 * classification provides combines three versions of a file (mine, the common parent and theirs)
 * the way a send/receive would. Version builds one side from a path and a text. Both Merge helpers
 * hand the three sides to mine's merger and then read the result back from mine, because the
 * merger writes its result there. Tests that expect conflicts also look for merge messages and for
 * conflict notes found through the project's comment manager. Each test runs inside a disposable
 * TestProject or StudyBibleProject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data;
using Paratext.Data.ProjectComments;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using Paratext.Data.StudyBible;
using PtxUtils;
using Tests.ProjectModel;
using Tests.StudyBible;
using Xunit;

namespace Tests.Merging
{
	/// <summary>
	/// Project files classified by path, and merged by the merger their classifier gives, as a
	/// send/receive does.
	/// </summary>
	[Collection("ProjectModel")]
	public class ClassifiedMergeTests
	{
		/// <summary>
		/// Gets the classifier for the path inside the project and puts the given content in its
		/// Text, so the same path can stand for any of the three sides.
		/// </summary>
		private static ProjectFileClassifier Version(string relPath, ScrText scrText, string text)
		{
			ProjectFileClassifier file = ProjectFileClassifier.Get(relPath, scrText);
			file.Text = text;
			return file;
		}

		/// <summary>Merges three versions of a file into mine; gives the merge messages.</summary>
		private static List<MergeMessage> Merge(ProjectFileClassifier mine, ProjectFileClassifier parent, ProjectFileClassifier theirs,
			out ProjectFileClassifier merged)
		{
			// The merger leaves its result in mine's Text, so mine itself is handed back as the
			// merged file.
			merged = mine;
			var messages = new List<MergeMessage>();
			// Ann is my user name and Bob is theirs; the conflict test later reads Bob back as the
			// message's TheirName. Whatever messages the merger reports are added to the list that
			// is returned.
			mine.GetMerger().Merge(new ProjectFileMergeData(mine, parent, theirs, "Ann", "Bob", messages));
			return messages;
		}

		/// <summary>Merges three texts of the file at relPath; gives mine's merged text.</summary>
		private static string Merge(ScrText scrText, string relPath, string mine, string parent, string theirs)
		{
			// All three sides share relPath, so they are classified alike and mine's merger is the
			// one for that file type.
			Merge(Version(relPath, scrText, mine), Version(relPath, scrText, parent), Version(relPath, scrText, theirs),
				out ProjectFileClassifier merged);
			return merged.Text;
		}

		/// <summary>
		/// Reads the attribute from each child of the root in document order; the explicit string
		/// cast gives null where an element lacks the attribute.
		/// </summary>
		private static string[] Keys(string xml, string attribute) =>
			XDocument.Parse(xml).Root.Elements().Select(e => (string)e.Attribute(attribute)).ToArray();

		[Fact]
		public void ProjectFiles_ClassifiedByPath()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// The path is given in lower case, yet the classifier reports book 2 and the
				// upper-case file path.
				ProjectFileClassifier book = ProjectFileClassifier.Get("02exotpj.sfm", scrText);
				Assert.Equal(ProjectFileType.Books, book.FileType);
				Assert.Equal(2, book.BookNum);
				Assert.Equal("02EXOTPJ.SFM", book.FilePath);
				Assert.Equal(ProjectFileType.PropertiesAndSettings, ProjectFileClassifier.Get("Settings.xml", scrText).FileType);
				Assert.Equal(ProjectFileType.Notes, ProjectFileClassifier.Get("Notes_Ann.xml", scrText).FileType);
				Assert.Equal(ProjectFileType.Interlinear, ProjectFileClassifier.Get("Interlinear_en_GEN.xml", scrText).FileType);
				// A path that matches no project file pattern is classified NotAProjectFile and
				// reports that it is not a project file.
				ProjectFileClassifier other = ProjectFileClassifier.Get("scratch.tmp", scrText);
				Assert.Equal(ProjectFileType.NotAProjectFile, other.FileType);
				Assert.False(other.IsProjectFile);
			}
		}

		[Fact]
		public void Book_DifferentVersesChanged_BothKept()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				string parent = TestProject.Genesis;
				// Mine changes verse 1 and theirs changes verse 2 of the same parent, so there is
				// nothing to conflict: both edits land, an untouched verse stays, and no message
				// is produced.
				List<MergeMessage> messages = Merge(Version("01GENTPJ.SFM", scrText, parent.Replace("In the beginning.", "In the start.")),
					Version("01GENTPJ.SFM", scrText, parent),
					Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.", "The land.")), out ProjectFileClassifier mine);
				Assert.Contains("\\v 1 In the start.", mine.Text);
				Assert.Contains("\\v 2 The land.", mine.Text);
				Assert.Contains("\\v 1 Thus.", mine.Text);
				Assert.Empty(messages);
			}
		}

		[Fact]
		public void Book_VerseAddedAfterLastVerseOfChapterThatIChanged_BothKept()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				string parent = TestProject.Genesis;
				// Theirs adds verse 3 right after verse 2, which mine changed; the expected text
				// has my new verse 2 followed directly by their verse 3.
				List<MergeMessage> messages = Merge(Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.", "The land.")),
					Version("01GENTPJ.SFM", scrText, parent),
					Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.\r\n", "The earth.\r\n\\v 3 Light.\r\n")), out ProjectFileClassifier mine);
				Assert.Contains("\\v 2 The land.\r\n\\v 3 Light.", mine.Text);
				Assert.Empty(messages);
			}
		}

		[Fact]
		public void Book_SameVerseChanged_ConflictNoteAndMergeMessage()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				string parent = TestProject.Genesis;
				// Both sides rewrite verse 2 differently, which is the case where the merge must
				// choose a side and record a conflict.
				List<MergeMessage> messages = Merge(Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.", "The world.")),
					Version("01GENTPJ.SFM", scrText, parent),
					Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.", "The land.")), out ProjectFileClassifier mine);
				// One change each: mine is kept, the conflict noted at the verse.
				Assert.Contains("\\v 2 The world.", mine.Text);
				var message = Assert.IsType<BookFileMergeMessage>(Assert.Single(messages));
				Assert.Equal(1, message.ConflictCount);
				Assert.Equal("Bob", message.TheirName);
				// The note is looked up through the project's comment manager rather than the
				// message, so the merge must have stored it with the project's notes, at the
				// conflicting verse.
				CommentThread thread = Assert.Single(CommentManager.Get(project.Open()).FindThreads());
				Assert.Equal("GEN 1:2", thread.Comments[0].VerseRefStr);
				Assert.Equal(NoteConflictType.VerseTextConflict, thread.Comments[0].ConflictType);
			}
		}

		/// <summary>
		/// Builds an addition that inserts USFM at the end of the referenced verse; the merge
		/// matches additions across the three sides by Guid.
		/// </summary>
		private static UsfmModify Addition(string guid, string reference, string usfm) => new UsfmModify
		{
			Guid = guid, Type = ModificationType.AddUsfm, UsfmContent = usfm,
			Attachment = new UsfmAttachment { Type = AttachmentType.VerseEnd, Reference = reference }
		};

		/// <summary>
		/// Serializes the additions into the XML text that a StudyBibleAdditions.xml file holds.
		/// </summary>
		private static string Additions(params UsfmModify[] additions) =>
			Memento.ToXmlString(new StudyBibleAdditions { UsfmModifyList = additions.ToList() }, true, false);

		[Fact]
		public void StudyBibleAdditions_AddedByEach_Kept_SameOneChanged_BiggerChangeWinsWithNote()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText scrText = project.Open();
				UsfmModify shared = Addition("g1", "GEN 1:1", "\\ef - note\\ef*");
				// Both sides change g1. From the parent's "note", mine grows to "a longer note",
				// nine characters more, while theirs only adds an s, so mine's bigger change is
				// expected to win. Mine also adds g2 and theirs adds g3, and both are expected to
				// survive.
				List<MergeMessage> messages = Merge(
					Version("StudyBibleAdditions.xml", scrText, Additions(Addition("g1", "GEN 1:1", "\\ef - a longer note\\ef*"), Addition("g2", "GEN 1:2", "mine"))),
					Version("StudyBibleAdditions.xml", scrText, Additions(shared)),
					Version("StudyBibleAdditions.xml", scrText, Additions(Addition("g1", "GEN 1:1", "\\ef - notes\\ef*"), Addition("g3", "GEN 2:1", "theirs"))),
					out ProjectFileClassifier mine);
				List<UsfmModify> merged = mine.Text.FromXmlString<StudyBibleAdditions>().UsfmModifyList;
				Assert.Equal(new[] { "g1", "g2", "g3" }, merged.Select(m => m.Guid).OrderBy(g => g).ToArray());
				Assert.Equal("\\ef - a longer note\\ef*", merged.Single(m => m.Guid == "g1").UsfmContent);
				var message = Assert.IsType<StudyBibleAdditionsMergeMessage>(Assert.Single(messages));
				Assert.True(message.PropagateMine);
				// The change that lost is recorded as a Study Bible conflict note at GEN 1:1.
				Comment note = Assert.Single(CommentManager.Get(project.Open()).FindThreads()).Comments[0];
				Assert.Equal("GEN 1:1", note.VerseRefStr);
				Assert.Equal(NoteConflictType.StudyBibleChangeConflict, note.ConflictType);
			}
		}

		[Fact]
		public void StudyBibleAdditions_MergedFile_ReadBackByTheProject()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText scrText = project.Open();
				// The parent has no additions, and each side adds one.
				Merge(Version("StudyBibleAdditions.xml", scrText, Additions(Addition("g2", "GEN 1:2", "mine"))),
					Version("StudyBibleAdditions.xml", scrText, Additions()),
					Version("StudyBibleAdditions.xml", scrText, Additions(Addition("g3", "GEN 2:1", "theirs"))), out ProjectFileClassifier mine);
				// Writing the merged file and then reopening the project must yield both
				// additions, which shows the merged XML is in the form the project reads.
				mine.Write();
				Assert.Equal(new[] { "g2", "g3" }, project.Open().StudyBibleOperations.ConnectedAdditions.Select(a => a.Guid).OrderBy(g => g));
			}
		}

		[Fact]
		public void ProjectUpdatesFile_CopiedUnderItsCasedName()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// The received copy is named in lower case, but the file expected on disk after
				// CopyFile is ProjectUpdates.xml, with the project's casing.
				ProjectFileClassifier received = Version("projectupdates.xml", scrText, "<AppliedUpdates />");
				received.ModificationDateTime = DateTime.Now;
				ProjectFileClassifier.Get("projectupdates.xml", scrText).CopyFile(received, false);
				Assert.True(File.Exists(Path.Combine(project.Dir, "ProjectUpdates.xml")));
			}
		}

		[Fact]
		public void SettingsFile_DifferentSettingsChanged_BothKept_CharacterListsMerged_NoHeader()
		{
			using (var project = new TestProject())
			{
				// In this worked case, mine renames FullName and adds c to ValidCharacters, while
				// theirs changes Language, turns ValidPunctuation into a single space and adds d.
				// A setting changed on one side only takes that side, and the character list,
				// changed by both, becomes the union a b c d.
				const string parent = "<ScriptureText><FullName>Test</FullName><Language>En</Language>" +
					"<ValidPunctuation>.</ValidPunctuation><ValidCharacters>a b</ValidCharacters></ScriptureText>";
				string merged = Merge(project.Open(), "Settings.xml",
					parent.Replace("Test", "Test project").Replace("a b<", "a b c<"), parent,
					parent.Replace(">En<", ">English<").Replace(">.<", "> <").Replace("a b<", "a b d<"));
				// PreserveWhitespace keeps the single-space ValidPunctuation; without it, the
				// whitespace-only text would be dropped on parsing.
				XElement root = XDocument.Parse(merged, LoadOptions.PreserveWhitespace).Root;
				Assert.Equal("Test project", root.Element("FullName").Value);
				Assert.Equal("English", root.Element("Language").Value);
				Assert.Equal(" ", root.Element("ValidPunctuation").Value);
				Assert.Equal("a b c d", root.Element("ValidCharacters").Value);
				// The merged settings file is expected to have no XML declaration, unlike the
				// notes file below.
				Assert.DoesNotContain("<?xml", merged);
			}
		}

		[Fact]
		public void NotesFile_CommentsAddedByBoth_AreAllKept()
		{
			using (var project = new TestProject())
			{
				// Mine adds a second comment to thread t1 and theirs adds a comment on a new
				// thread t2; Date serves only to tell the three comments apart.
				const string parent = "<CommentList><Comment Thread=\"t1\" User=\"Ann\" Date=\"1\"><Contents>a</Contents></Comment></CommentList>";
				string merged = Merge(project.Open(), "Notes_Ann.xml",
					parent.Replace("</CommentList>", "<Comment Thread=\"t1\" User=\"Ann\" Date=\"2\"/></CommentList>"), parent,
					parent.Replace("</CommentList>", "<Comment Thread=\"t2\" User=\"Bob\" Date=\"3\"/></CommentList>"));
				Assert.Equal(new[] { "1", "2", "3" }, Keys(merged, "Date"));
				// The merged notes file is expected to begin with an XML declaration.
				Assert.StartsWith("<?xml", merged);
			}
		}

		[Fact]
		public void TermRenderingsFile_RenderingListsAndDenialsMerged()
		{
			using (var project = new TestProject())
			{
				const string parent = "<TermRenderingsList><TermRendering Id=\"grace\"><Renderings>favour</Renderings><Denials><Denial>GEN 1:1</Denial></Denials></TermRendering></TermRenderingsList>";
				// Renderings form a ||-separated list: the parent has favour, mine adds kindness
				// and theirs adds gift, giving favour||kindness||gift. Denials, one added on each
				// side, are merged into three in the same way.
				string merged = Merge(project.Open(), "TermRenderings.xml",
					parent.Replace("favour", "favour||kindness").Replace("</Denials>", "<Denial>GEN 1:2</Denial></Denials>"), parent,
					parent.Replace("favour", "favour||gift").Replace("</Denials>", "<Denial>GEN 1:3</Denial></Denials>"));
				XElement term = XDocument.Parse(merged).Root.Element("TermRendering");
				Assert.Equal("favour||kindness||gift", term.Element("Renderings").Value);
				Assert.Equal(new[] { "GEN 1:1", "GEN 1:2", "GEN 1:3" }, term.Element("Denials").Elements().Select(e => e.Value).ToArray());
			}
		}

		[Fact]
		public void InterlinearFile_VersesChangedByEach_BothKept_VerseDataNotMergedKeepsMine()
		{
			using (var project = new TestProject())
			{
				const string parent = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<InterlinearData GlossLanguage=\"en\" BookId=\"GEN\">\r\n  <Verses>\r\n" +
					"    <item><string>GEN 1:1</string><VerseData Hash=\"a\" /></item>\r\n" +
					"    <item><string>GEN 1:2</string><VerseData Hash=\"b\" /></item>\r\n" +
					"  </Verses>\r\n</InterlinearData>\r\n";
				// Mine changes both verses, while theirs changes verse 2 and adds verse 3.
				string mine = parent.Replace("Hash=\"a\"", "Hash=\"a-mine\"").Replace("Hash=\"b\"", "Hash=\"b-mine\"");
				// Their new item escapes > and holds a comment that contains </item>, so the merge
				// must read items as XML rather than cut the text at closing tags; the hash is
				// expected to read back as "c > b".
				string theirs = parent.Replace("Hash=\"b\"", "Hash=\"b-theirs\"").Replace("  </Verses>",
					"    <item><string>GEN 1:3</string><VerseData Hash=\"c &gt; b\"><!-- </item> --></VerseData></item>\r\n  </Verses>");
				XElement root = XDocument.Parse(Merge(project.Open(), "Interlinear_en_GEN.xml", mine, parent, theirs)).Root;
				Assert.Equal("en", (string)root.Attribute("GlossLanguage"));
				// Verse 2, changed by both, keeps mine's verse data because that data is not
				// merged; mine's verse 1 and their new verse 3 are both kept.
				Assert.Equal(new[] { "a-mine", "b-mine", "c > b" }, root.Descendants("VerseData").Select(v => (string)v.Attribute("Hash")).ToArray());
			}
		}

		/// <summary>Turns a failed assertion into an exception (by default it ends the process).</summary>
		private sealed class ThrowOnFail : TraceListener
		{
			/// <summary>
			/// Trace text is discarded; only failures matter to this listener.
			/// </summary>
			public override void Write(string message) { }
			public override void WriteLine(string message) { }
			/// <summary>
			/// Throwing turns a failed assertion inside the merge into a test failure that carries
			/// the assertion's message.
			/// </summary>
			public override void Fail(string message, string detailMessage) => throw new InvalidOperationException(message);
		}

		[Fact]
		public void InterlinearFile_TheirsWithTwoKindsOfRecord_FallbackMergeRuns()
		{
			using (var project = new TestProject())
			{
				const string parent = "<InterlinearData GlossLanguage=\"en\" BookId=\"GEN\"><Verses>" +
					"<item><string>GEN 1:1</string><VerseData Hash=\"a\" /></item><item><string>GEN 1:2</string><VerseData Hash=\"b\" /></item>" +
					"</Verses></InterlinearData>";
				// Trace.Listeners is shared by the whole process: the current listeners are saved
				// and replaced by ThrowOnFail alone, so any assertion that fails during the merge
				// throws out of it.
				TraceListener[] listeners = Trace.Listeners.Cast<TraceListener>().ToArray();
				Trace.Listeners.Clear();
				Trace.Listeners.Add(new ThrowOnFail());
				string merged;
				try
				{
					// Theirs adds an <other /> element beside the item records, giving the two
					// kinds of record that the test name ties to the fallback merge.
					merged = Merge(project.Open(), "Interlinear_en_GEN.xml", parent.Replace("\"a\"", "\"a-mine\""), parent,
						parent.Replace("\"b\"", "\"b-theirs\"").Replace("</Verses>", "<other /></Verses>"));
				}
				finally
				{
					// This runs in finally so the original listeners are put back even if the
					// merge throws.
					Trace.Listeners.Clear();
					Trace.Listeners.AddRange(listeners);
				}
				// The fallback still merges per verse, keeping mine's verse 1 and theirs' verse 2.
				Assert.Equal(new[] { "a-mine", "b-theirs" }, XDocument.Parse(merged).Root.Descendants("VerseData").Select(v => (string)v.Attribute("Hash")));
			}
		}

		[Fact]
		public void GlossaryBook_EntriesAddedByEach_BothKept()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				const string parent = "\\id GLO\r\n\\c 1\r\n\\p \\k grace\\k* gift.\r\n";
				// The file name comes from the project settings for book 109, whose text here
				// carries the GLO id; each side appends a different entry.
				string merged = Merge(scrText, scrText.Settings.BookFileName(109),
					parent + "\\p \\k faith\\k* trust.\r\n", parent, parent + "\\p \\k hope\\k* wait.\r\n");
				Assert.Contains("\\k faith\\k* trust.", merged);
				Assert.Contains("\\k grace\\k* gift.", merged);
				Assert.Contains("\\k hope\\k* wait.", merged);
			}
		}

		[Fact]
		public void HyphenationList_WordsAddedChangedDeleted_ConflictTakesTheirsUnlessAGuess()
		{
			using (var project = new TestProject())
			{
				// Mine: apple approved, fig changed, cherry added, kiwi deleted; theirs: banana changed,
				// apple guessed again, fig changed, date added.
				string merged = Merge(project.Open(), "hyphenatedWords.txt", "*ba=na=na\r\n*app=le\r\n*f=ig\r\n*cher=ry\r\n",
					"*ba=na=na\r\nap=ple\r\n*fig\r\n*kiwi\r\n", "*ba=nana\r\na=pple\r\n*fi=g\r\n*kiwi\r\ndate\r\n");
				// A star marks an approved word and no star marks a guess. Mine's approved *app=le
				// beats their guess a=pple, fig changed on both sides goes to theirs as *fi=g, and
				// banana changed only by theirs becomes *ba=nana. Lines that begin with # or hold
				// a double quote are skipped, so only word entries are compared, in alphabetical
				// order.
				Assert.Equal(new[] { "*app=le", "*ba=nana", "*cher=ry", "*fi=g", "date" },
					merged.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("#") && !l.Contains("\"")).ToArray());
			}
		}

		[Fact]
		public void NewestWinsFile_AndTakeMineFile()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// Sets each side's modification time to 1 January of the given year before
				// merging; the parent's text never appears in the results.
				string MergeDated(string relPath, int mineYear, int theirYear)
				{
					ProjectFileClassifier mine = Version(relPath, scrText, "mine"), theirs = Version(relPath, scrText, "theirs");
					mine.ModificationDateTime = new DateTime(mineYear, 1, 1);
					theirs.ModificationDateTime = new DateTime(theirYear, 1, 1);
					Merge(mine, Version(relPath, scrText, "parent"), theirs, out ProjectFileClassifier merged);
					return merged.Text;
				}

				// readme.txt takes whichever side is newer, in either direction.
				Assert.Equal("theirs", MergeDated("readme.txt", 2020, 2021));
				Assert.Equal("mine", MergeDated("readme.txt", 2021, 2020));
				// ProjectProgress.tsv keeps mine even though theirs is newer.
				Assert.Equal("mine", MergeDated("ProjectProgress.tsv", 2020, 2021));
			}
		}
	}
}
