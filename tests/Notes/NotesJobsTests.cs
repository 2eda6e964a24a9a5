using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectComments;
using Paratext.Data.Users;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Notes
{
	[Collection("ProjectModel")]
	public class NotesJobsTests
	{
		[Fact]
		public void ThreadAndReplyFromTwoUsersAreReadBack()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				ScrText bob = new XmlProjectScrText(new ProjectName(project.Dir), new ParatextUser("Bob", false));
				var vref = new VerseRef("GEN 1:1", ann.Settings.Versification);
				var manager = CommentManager.Get(ann);
				var sel = new ScriptureSelection(vref, "beginning", 12, "In the ", ".");
				var thread = manager.CreateThread(ann, sel, NoteStatus.Todo, null, null, null, false);
				thread.Comments[0].AddTextToContent("Check this word", false);
				manager.AddComment(thread.Comments[0]);
				manager.Save();

				CommentManager.RemoveCommentManager(ann);
				var bobManager = CommentManager.Get(bob);
				var reply = new Comment(bob.User) { Thread = thread.Id, VerseRefStr = "GEN 1:1" };
				reply.AddTextToContent("Agreed", false);
				bobManager.AddComment(reply);
				bobManager.Save();

				Assert.True(File.Exists(Path.Combine(project.Dir, "Notes_Ann.xml")));
				Assert.True(File.Exists(Path.Combine(project.Dir, "Notes_Bob.xml")));
				CommentManager.RemoveCommentManager(bob);
				var read = CommentManager.Get(project.Open()).FindThread(thread.Id);
				Assert.Equal(new[] { "Ann", "Bob" }, read.Comments.Select(c => c.User));
				Assert.Equal("beginning", read.Comments[0].SelectedText);
				Assert.Equal("Agreed", read.Comments[1].Contents.InnerText);
				CommentManager.RemoveCommentManager(ann);
			}
		}
	}
}
