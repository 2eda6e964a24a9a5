using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using PtxUtils;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Merging
{
	/// <summary>
	/// Merging project files as a send/receive does: three versions handed to a merger, the
	/// result left in mine.
	/// </summary>
	[Collection("ProjectModel")]
	public class MergingJobsTests
	{
		private const string NotesParent = "<CommentList><Comment Thread=\"t1\" User=\"Ann\" Date=\"1\"><Contents>a</Contents></Comment></CommentList>";

		private static XmlMerger NotesMerger() => new XmlMerger(
			new XmlListMergeInfo("/CommentList", "concat(@Thread,'/',@User,'/',@Date)")) { ResolveDuplicateKey = (a, b) => { } };

		private static string[] Keys(string xml, string attribute) =>
			XDocument.Parse(xml).Root.Elements().Select(e => (string)e.Attribute(attribute)).ToArray();

		[Fact]
		public void NotesFile_CommentsAddedByBoth_AreAllKept()
		{
			var data = MergeData.Of(NotesParent.Replace("</CommentList>", "<Comment Thread=\"t1\" User=\"Ann\" Date=\"2\"/></CommentList>"),
				NotesParent, NotesParent.Replace("</CommentList>", "<Comment Thread=\"t2\" User=\"Bob\" Date=\"3\"/></CommentList>"));
			NotesMerger().Merge(data);
			Assert.Equal(new[] { "1", "2", "3" }, Keys(data.Mine.Text, "Date"));
			Assert.StartsWith("<?xml", data.Mine.Text);
		}

		[Fact]
		public void SettingsFile_DifferentSettingsChanged_BothKeptWithoutHeader()
		{
			const string parent = "<ScriptureText><Name>TPJ</Name><FullName>Test</FullName><Language>En</Language></ScriptureText>";
			var data = MergeData.Of(parent.Replace("Test", "Test project"), parent, parent.Replace(">En<", ">English<"));
			new XmlMerger(new XmlListMergeInfo("/ScriptureText", "name(.)")) { OutputXmlHeader = false }.Merge(data);
			XElement root = XDocument.Parse(data.Mine.Text).Root;
			Assert.Equal("Test project", root.Element("FullName").Value);
			Assert.Equal("English", root.Element("Language").Value);
			Assert.DoesNotContain("<?xml", data.Mine.Text);
		}

		[Fact]
		public void TermRenderingsFile_NestedListsMerged_LeafConflictTakesTheirs()
		{
			const string parent = "<TermRenderingsList><TermRendering Id=\"grace\"><Renderings>favour</Renderings><Denials><Denial>GEN 1:1</Denial></Denials></TermRendering></TermRenderingsList>";
			string mine = parent.Replace("favour", "kindness").Replace("</Denials>", "<Denial>GEN 1:2</Denial></Denials>");
			string theirs = parent.Replace("favour", "gift").Replace("</Denials>", "<Denial>GEN 1:3</Denial></Denials>");
			var data = MergeData.Of(mine, parent, theirs);
			new XmlMerger(new XmlListMergeInfo("/TermRenderingsList", "@Id"), new XmlListMergeInfo("TermRendering", "name(.)"),
				new XmlListMergeInfo("Denials", ".")).Merge(data);
			XElement term = XDocument.Parse(data.Mine.Text).Root.Element("TermRendering");
			Assert.Equal("gift", term.Element("Renderings").Value);
			Assert.Equal(new[] { "GEN 1:1", "GEN 1:2", "GEN 1:3" }, term.Element("Denials").Elements().Select(e => e.Value).ToArray());
		}

		[Fact]
		public void InterlinearFile_VersesChangedByEach_BothKept_NoMergeElementKeepsMine()
		{
			const string parent = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<InterlinearData GlossLanguage=\"en\" BookId=\"GEN\">\r\n  <Verses>\r\n" +
				"    <item><string>GEN 1:1</string><VerseData Hash=\"a\"><Cluster>x</Cluster></VerseData></item>\r\n" +
				"    <item><string>GEN 1:2</string><VerseData Hash=\"b\"><Cluster>y</Cluster></VerseData></item>\r\n" +
				"  </Verses>\r\n</InterlinearData>\r\n";
			string mine = parent.Replace("<Cluster>x</Cluster>", "<Cluster>x1</Cluster>").Replace("Hash=\"b\"", "Hash=\"b-mine\"");
			string theirs = parent.Replace("<Cluster>y</Cluster>", "<Cluster>y2</Cluster>").Replace("Hash=\"b\"", "Hash=\"b-theirs\"") +
				"";
			theirs = theirs.Replace("  </Verses>", "    <item><string>GEN 1:3</string><VerseData Hash=\"c\" Note=\"a &gt; b\"><!-- </item> --></VerseData></item>\r\n  </Verses>");
			var data = MergeData.Of(mine, parent, theirs);
			new FastXmlMerger(new FastXmlMergeInfo("/InterlinearData/Verses", FastXmlKeyType.Element, "string"),
				new FastXmlMergeInfo("/InterlinearData/Verses/item/VerseData", FastXmlKeyType.NoMerge, null)).Merge(data);
			XElement verses = XDocument.Parse(data.Mine.Text).Root.Element("Verses");
			Assert.Equal(new[] { "GEN 1:1", "GEN 1:2", "GEN 1:3" }, verses.Elements().Select(e => e.Element("string").Value).ToArray());
			Assert.Equal("x1", verses.Elements().First().Element("VerseData").Value);
			// Both changed the verse data of GEN 1:2: it is not merged, mine is kept.
			Assert.Equal("b-mine", (string)verses.Elements().ElementAt(1).Element("VerseData").Attribute("Hash"));
			Assert.Equal("en", (string)XDocument.Parse(data.Mine.Text).Root.Attribute("GlossLanguage"));
		}

		[Fact]
		public void GlossaryBook_EntriesAddedByEach_BothKept()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				const string parent = "\\id GLO\r\n\\c 1\r\n\\p \\k grace\\k* gift.\r\n";
				var data = new MergeData(new MergeFile(parent + "\\p \\k faith\\k* trust.\r\n", scrText: scrText, bookNum: 109),
					new MergeFile(parent, scrText: scrText, bookNum: 109),
					new MergeFile(parent + "\\p \\k hope\\k* wait.\r\n", scrText: scrText, bookNum: 109));
				new GlossaryFileMerger().Merge(data);
				string text = data.Mine.Text;
				Assert.Contains("\\k faith\\k* trust.", text);
				Assert.Contains("\\k grace\\k* gift.", text);
				Assert.Contains("\\k hope\\k* wait.", text);
			}
		}

		[Fact]
		public void IniFile_KeysChangedByEach_BothKept_SameKeyTakesTheirs()
		{
			const string parent = "[Main]\r\na=1\r\nb=2\r\n";
			var data = MergeData.Of("[Main]\r\na=1\r\nb=3\r\nc=4\r\n", parent, "[Main]\r\na=5\r\nb=6\r\n[Other]\r\nd=7\r\n");
			new IniFileMerger().Merge(data);
			var merged = new IniLines(data.Mine.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
			Assert.Equal(new[] { "a=5", "b=6", "c=4" }, merged.ReadSection("Main").Select(p => p.Key + "=" + p.Value).ToArray());
			Assert.Equal("7", merged.ReadSection("Other").Single().Value);
		}

		[Fact]
		public void NewestWins_AndTakeMine()
		{
			var older = new DateTime(2020, 1, 1);
			var newer = new DateTime(2021, 1, 1);
			var data = new MergeData(new MergeFile("mine", older), new MergeFile("parent"), new MergeFile("theirs", newer));
			new SimpleProjectFileMerger().Merge(data);
			Assert.Equal("theirs", data.Mine.Text);

			data = new MergeData(new MergeFile("mine", newer), new MergeFile("parent"), new MergeFile("theirs", older));
			new SimpleProjectFileMerger().Merge(data);
			Assert.Equal("mine", data.Mine.Text);

			data = new MergeData(new MergeFile("mine", older), new MergeFile("parent"), new MergeFile("theirs", newer));
			new TakeMineFileMerger().Merge(data);
			Assert.Equal("mine", data.Mine.Text);
		}

		[Fact]
		public void RevisionSummary_WithMergeMessages_ParsedBack()
		{
			var bookMessage = new BookFileMergeMessage { ScrTextName = "TPJ", ConflictCount = 2, TheirName = "Bob" };
			bookMessage.TwoWayMergeBooks.Add("GEN");
			var summary = new RevisionSummary("merged", new System.Collections.Generic.List<MergeMessage>
				{ bookMessage, new SimpleMergeMessage { Message = "duplicate tasks" } }) { MachineName = "pc1" };

			RevisionSummary parsed = RevisionSummary.Parse(summary.ToXmlString());
			Assert.Equal("merged", parsed.Comment);
			Assert.Equal("pc1", parsed.MachineName);
			var book = Assert.IsType<BookFileMergeMessage>(parsed.MergeMessages[0]);
			Assert.Equal(2, book.ConflictCount);
			Assert.Equal("Bob", book.TheirName);
			Assert.Equal(new[] { "GEN" }, book.TwoWayMergeBooks);
			Assert.Equal("duplicate tasks", parsed.MergeMessages[1].ToString());
			Assert.Null(parsed.IsNormalizationChange);
			// A plain-text description (older revisions) becomes the comment.
			Assert.Equal("just text", RevisionSummary.Parse("just text").Comment);
		}

		[Fact]
		public void FileTypes_HaveDisplayNames()
		{
			Assert.Equal("Books", ProjectFileType.Books.ToLocalizedString());
			Assert.Equal("Properties and Settings", ProjectFileType.PropertiesAndSettings.ToLocalizedString());
			Assert.Equal("", ProjectFileType.NotAProjectFile.ToLocalizedString());
			Assert.All(Enum.GetValues(typeof(ProjectFileType)).Cast<ProjectFileType>()
				.Except(new[] { ProjectFileType.NotAProjectFile, ProjectFileType.StudyBibleAdditions }),
				type => Assert.NotEqual("", type.ToLocalizedString()));
		}
	}
}
