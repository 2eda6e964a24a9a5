using System.Collections.Generic;
using System.IO;
using System.Linq;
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
			merged = mine;
			var messages = new List<MergeMessage>();
			mine.GetMerger().Merge(new ProjectFileMergeData(mine, parent, theirs, "Ann", "Bob", messages));
			return messages;
		}

		[Fact]
		public void ProjectFiles_ClassifiedByPath()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				ProjectFileClassifier book = ProjectFileClassifier.Get("02exotpj.sfm", scrText);
				Assert.Equal(ProjectFileType.Books, book.FileType);
				Assert.Equal(2, book.BookNum);
				Assert.Equal("02EXOTPJ.SFM", book.FilePath);
				Assert.Equal(ProjectFileType.PropertiesAndSettings, ProjectFileClassifier.Get("Settings.xml", scrText).FileType);
				Assert.Equal(ProjectFileType.Notes, ProjectFileClassifier.Get("Notes_Ann.xml", scrText).FileType);
				Assert.Equal(ProjectFileType.Interlinear, ProjectFileClassifier.Get("Interlinear_en_GEN.xml", scrText).FileType);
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
		public void Book_SameVerseChanged_ConflictNoteAndMergeMessage()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				string parent = TestProject.Genesis;
				List<MergeMessage> messages = Merge(Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.", "The world.")),
					Version("01GENTPJ.SFM", scrText, parent),
					Version("01GENTPJ.SFM", scrText, parent.Replace("The earth.", "The land.")), out ProjectFileClassifier mine);
				// One change each: mine is kept, the conflict noted at the verse.
				Assert.Contains("\\v 2 The world.", mine.Text);
				var message = Assert.IsType<BookFileMergeMessage>(Assert.Single(messages));
				Assert.Equal(1, message.ConflictCount);
				Assert.Equal("Bob", message.TheirName);
				CommentThread thread = Assert.Single(CommentManager.Get(project.Open()).FindThreads());
				Assert.Equal("GEN 1:2", thread.Comments[0].VerseRefStr);
				Assert.Equal(NoteConflictType.VerseTextConflict, thread.Comments[0].ConflictType);
			}
		}

		private static UsfmModify Addition(string guid, string reference, string usfm) => new UsfmModify
		{
			Guid = guid, Type = ModificationType.AddUsfm, UsfmContent = usfm,
			Attachment = new UsfmAttachment { Type = AttachmentType.VerseEnd, Reference = reference }
		};

		private static string Additions(params UsfmModify[] additions) =>
			Memento.ToXmlString(new StudyBibleAdditions { UsfmModifyList = additions.ToList() }, true, false);

		[Fact]
		public void StudyBibleAdditions_AddedByEach_Kept_SameOneChanged_BiggerChangeWinsWithNote()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText scrText = project.Open();
				UsfmModify shared = Addition("g1", "GEN 1:1", "\\ef - note\\ef*");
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
				Comment note = Assert.Single(CommentManager.Get(project.Open()).FindThreads()).Comments[0];
				Assert.Equal("GEN 1:1", note.VerseRefStr);
				Assert.Equal(NoteConflictType.StudyBibleChangeConflict, note.ConflictType);
			}
		}
	}
}
