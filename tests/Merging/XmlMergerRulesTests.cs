/*
 * Exercises the options of XmlMerger and FastXmlMerger on small lists whose children are matched
 * by an Id or N attribute. Of wraps three texts as mine, parent and theirs for the same path. Each
 * merger writes its result into mine's Text, which the tests parse back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using PtxUtils;
using Xunit;

namespace Tests.Merging
{
	/// <summary>
	/// The rules of the XML mergers: callbacks, deletes, order, empty and invalid sides.
	/// </summary>
	public class XmlMergerRulesTests
	{
		/// <summary>
		/// Values reads this parent as a, b, c, 3; LastUsedID also carries an Id, so it is matched
		/// like a tag.
		/// </summary>
		private const string Parent = "<TagList><Tag Id=\"1\">a</Tag><Tag Id=\"2\">b</Tag><Tag Id=\"3\">c</Tag><LastUsedID Id=\"L\">3</LastUsedID></TagList>";

		private static XmlMerger TagMerger() => new XmlMerger(new XmlListMergeInfo("/TagList", "@Id"));

		/// <summary>Three versions of a file that is no project file, merged by the merger under test.</summary>
		internal static ProjectFileMergeData Of(string mine, string parent, string theirs)
		{
			ProjectFileClassifier Version(string text)
			{
				// The merger under test is called directly rather than chosen through
				// classification, so the classifier here only holds the text.
				ProjectFileClassifier file = ProjectFileClassifier.Get("list.xml", 0);
				file.Text = text;
				return file;
			}
			return new ProjectFileMergeData(Version(mine), Version(parent), Version(theirs), "Ann", "Bob", new List<MergeMessage>());
		}

		private static string[] Values(string xml) => XDocument.Parse(xml).Root.Elements().Select(e => e.Value).ToArray();

		[Fact]
		public void DuplicateKey_ThrowsUnlessResolved()
		{
			// Mine gives tag 3 the Id 1, so two elements share key 1; with no resolver set, the
			// merge throws.
			string mine = Parent.Replace("<Tag Id=\"3\">", "<Tag Id=\"1\">");
			Assert.Throws<MergeDuplicateKeyException>(() => TagMerger().Merge(Of(mine, Parent, Parent.Replace(">a<", ">x<"))));

			XPathNavigator seenFirst = null, seenSecond = null;
			var merger = TagMerger();
			// The resolver only records its arguments: it sees the first element (a) and then the
			// second (c), and the expected result leaves c out and takes theirs' y for tag 2.
			merger.ResolveDuplicateKey = (first, second) => { seenFirst = first; seenSecond = second; };
			var data = Of(mine, Parent, Parent.Replace(">b<", ">y<"));
			merger.Merge(data);
			Assert.Equal("a", seenFirst.Value);
			Assert.Equal("c", seenSecond.Value);
			Assert.Equal(new[] { "a", "y", "3" }, Values(data.Mine.Text));
		}

		[Fact]
		public void Conflict_CallbackDecides_OnNavigatorsWithoutParent()
		{
			var merger = TagMerger();
			// LastUsedID keeps the larger number, so mine's 9 beats 5; every other conflict goes
			// to the default, which takes theirs' t for tag 1.
			merger.ResolveConflict = (my, their, parent) =>
				my.Name == "LastUsedID" && int.Parse(my.Value) > int.Parse(their.Value) ? my : XmlMerger.DefaultResolveConflict(my, their, parent);
			XPathNavigator mine = XDocument.Parse(Parent.Replace(">3</Last", ">9</Last").Replace(">a<", ">m<")).Root.CreateNavigator();
			XPathNavigator theirs = XDocument.Parse(Parent.Replace(">3</Last", ">5</Last").Replace(">a<", ">t<")).Root.CreateNavigator();
			string mineBefore = mine.OuterXml;

			// No parent is passed; the check after the merge shows it leaves mine's navigator
			// unchanged.
			XPathNavigator result = merger.Merge(mine, theirs, null);
			Assert.Equal(new[] { "t", "b", "c", "9" }, Values(result.OuterXml));
			Assert.Equal(mineBefore, mine.OuterXml);
		}

		[Fact]
		public void DeletedByOneChangedByOther_KeptUnlessDeletesPreferred()
		{
			string mine = Parent.Replace("<Tag Id=\"2\">b</Tag>", "");
			string theirs = Parent.Replace(">b<", ">changed<");
			var data = Of(mine, Parent, theirs);
			TagMerger().Merge(data);
			Assert.Contains("changed", Values(data.Mine.Text));

			data = Of(mine, Parent, theirs);
			var merger = TagMerger();
			// By default, their change to tag 2 is kept over mine's deletion; with this option
			// set, the deletion wins.
			merger.PreferDeletesOverChanges = true;
			merger.Merge(data);
			Assert.Equal(new[] { "a", "c", "3" }, Values(data.Mine.Text));
		}

		[Fact]
		public void BothReordered_StrictOrderThrows_OtherRulesKeepMyOrder()
		{
			// Mine moves tag 2 to the front and theirs moves tag 3 to the front. Strict order
			// rejects the two differing orders, while the default rule keeps mine's order.
			string mine = "<TagList><Tag Id=\"2\">b</Tag><Tag Id=\"1\">a</Tag><Tag Id=\"3\">c</Tag></TagList>";
			string theirs = "<TagList><Tag Id=\"3\">c</Tag><Tag Id=\"1\">a</Tag><Tag Id=\"2\">b</Tag></TagList>";
			string parent = "<TagList><Tag Id=\"1\">a</Tag><Tag Id=\"2\">b</Tag><Tag Id=\"3\">c</Tag></TagList>";
			var strict = TagMerger();
			strict.ElementMergeOrderRule = MergeUtils.MergeOrderRules.Rule1StrictOrder;
			Assert.Throws<MergeOrderConflictException>(() => strict.Merge(Of(mine, parent, theirs)));

			var data = Of(mine, parent, theirs);
			TagMerger().Merge(data);
			Assert.Equal(new[] { "b", "a", "c" }, Values(data.Mine.Text));
		}

		[Fact]
		public void EmptySide_OtherSideTaken()
		{
			// An empty text on either side means the other side's text is taken unchanged.
			var data = Of(Parent, Parent, "");
			TagMerger().Merge(data);
			Assert.Equal(Parent, data.Mine.Text);
			data = Of("", Parent, Parent);
			TagMerger().Merge(data);
			Assert.Equal(Parent, data.Mine.Text);
		}

		[Fact]
		public void FastMerger_InvalidTheirs_MineKeptAndTheirsSavedForLater()
		{
			// Theirs cannot be parsed: mine is kept, and their text is saved to a file in the temp
			// merge folder, which the test finds as the newest file there and deletes after the
			// check.
			var data = Of(Parent, Parent, "<TagList><Tag>");
			new FastXmlMerger().Merge(data);
			Assert.Equal(Parent, data.Mine.Text);
			string saved = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "merge"))
				.Select(f => new FileInfo(f)).OrderByDescending(f => f.LastWriteTimeUtc).First().FullName;
			Assert.Equal("<TagList><Tag>", File.ReadAllText(saved));
			File.Delete(saved);
		}

		[Fact]
		public void FastMerger_ItemsAddedOnBothSidesWithoutParent_AllKept()
		{
			// With an empty parent, every item counts as added. The nested item x is not a direct
			// child of the root, so the top level lists 1, 2 and 3, with mine's order first.
			var data = Of("<L><I N=\"1\"/><I N=\"2\"><I N=\"x\"/></I></L>", "", "<L><I N=\"3\"/><I N=\"1\"/></L>");
			new FastXmlMerger(new FastXmlMergeInfo("/L", FastXmlKeyType.Attribute, "N")).Merge(data);
			Assert.Equal(new[] { "1", "2", "3" },
				XDocument.Parse(data.Mine.Text).Root.Elements().Select(e => (string)e.Attribute("N")).ToArray());
		}

		[Fact]
		public void FastMerger_RootAttributeChangedByMine_KeptBesideTheirRecordChange()
		{
			// Mine changes the root attribute V and theirs adds X to item 1; both changes are
			// expected in the result.
			var data = Of("<L V=\"2\"><I N=\"1\"/></L>", "<L V=\"1\"><I N=\"1\"/></L>", "<L V=\"1\"><I N=\"1\" X=\"y\"/></L>");
			new FastXmlMerger(new FastXmlMergeInfo("/L", FastXmlKeyType.Attribute, "N")).Merge(data);
			XElement merged = XDocument.Parse(data.Mine.Text).Root;
			Assert.Equal("2", (string)merged.Attribute("V"));
			Assert.Equal("y", (string)merged.Element("I").Attribute("X"));
		}
	}
}
