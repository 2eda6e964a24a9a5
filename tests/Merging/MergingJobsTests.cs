/*
 * Runs an INI file through IniFileMerger, round-trips a RevisionSummary that carries merge
 * messages through its XML form, and checks the display names of the project file types. The INI
 * test borrows XmlMergerRulesTests.Of to build its three sides and reads the merged result from
 * mine's text.
 */
using System;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using PtxUtils;
using Xunit;

namespace Tests.Merging
{
	/// <summary>
	/// An INI file merged by its merger, the file types' display names, and the revision summary
	/// that keeps the merge messages.
	/// </summary>
	public class MergingJobsTests
	{
		[Fact]
		public void IniFile_KeysChangedByEach_BothKept_SameKeyTakesTheirs()
		{
			const string parent = "[Main]\r\na=1\r\nb=2\r\n";
			// The parent has a=1 and b=2. Mine sets b=3 and adds c=4, while theirs sets a=5 and
			// b=6 and adds section Other with d=7. The expected result is a=5 from theirs alone,
			// b=6 because theirs wins when both sides change a key, c=4 kept and Other added.
			var data = XmlMergerRulesTests.Of("[Main]\r\na=1\r\nb=3\r\nc=4\r\n", parent, "[Main]\r\na=5\r\nb=6\r\n[Other]\r\nd=7\r\n");
			new IniFileMerger().Merge(data);
			// Splitting on both CRLF and LF accepts either line ending in the merged text.
			var merged = new IniLines(data.Mine.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
			Assert.Equal(new[] { "a=5", "b=6", "c=4" }, merged.ReadSection("Main").Select(p => p.Key + "=" + p.Value).ToArray());
			Assert.Equal("7", merged.ReadSection("Other").Single().Value);
		}

		[Fact]
		public void RevisionSummary_WithMergeMessages_ParsedBack()
		{
			var bookMessage = new BookFileMergeMessage { ScrTextName = "TPJ", ConflictCount = 2, TheirName = "Bob" };
			bookMessage.TwoWayMergeBooks.Add("GEN");
			var summary = new RevisionSummary("merged", new System.Collections.Generic.List<MergeMessage>
				{ bookMessage, new SimpleMergeMessage { Message = "duplicate tasks" } }) { MachineName = "pc1" };

			// Every field asserted below must survive serialization and parsing;
			// IsNormalizationChange, which is never set, comes back null.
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
			Assert.Equal("", ProjectFileType.ChorusProjectSettings.ToLocalizedString());
			Assert.All(Enum.GetValues(typeof(ProjectFileType)).Cast<ProjectFileType>()
				.Except(new[] { ProjectFileType.NotAProjectFile, ProjectFileType.StudyBibleAdditions, ProjectFileType.ChorusProjectSettings }),
				type => Assert.NotEqual("", type.ToLocalizedString()));
		}
	}
}
