using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectComments.Filters;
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
				// A date stored in another form is read by the fallback parse.
				Assert.Equal(new DateTime(2020, 5, 13), new Comment(bob.User) { Date = "13.05.2020 10:00:00" }.DateTime.Date);
				CommentManager.RemoveCommentManager(ann);
			}
		}

		/// <summary>A saved thread on GEN 1:1 by Ann with the given contents.</summary>
		private static CommentThread NewThread(ScrText scrText, string text)
		{
			var manager = CommentManager.Get(scrText);
			var sel = new ScriptureSelection(new VerseRef("GEN 1:1", scrText.Settings.Versification), "beginning", 12, "In the ", ".");
			var thread = manager.CreateThread(scrText, sel, NoteStatus.Todo, null, null, null, false);
			thread.Comments[0].AddTextToContent(text, false);
			manager.AddComment(thread.Comments[0]);
			manager.Save();
			return thread;
		}

		[Fact]
		public void ThreadEditedThroughSaveEdits()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var tags = CommentTags.Get(ann);
				tags.AddOrUpdate(new CommentTag("Ask consultant", "03question1"));
				tags.Save();
				int tagId = tags.GetAllTags().Single(t => t.Name == "Ask consultant").Id;
				var manager = CommentManager.Get(ann);
				var thread = NewThread(ann, "First");

				var state = new ThreadEditState("<p>Please look</p>", "Bob") { Status = NoteStatus.Done, TagsAdded = new[] { tagId } };
				Assert.True(CommentEditHelper.SaveEdits(null, manager, thread, state, true, out _, out _));
				Assert.Equal(2, thread.Comments.Count);
				Assert.Equal(NoteStatus.Done, thread.Status);
				Assert.Equal("Bob", thread.AssignedUser);
				Assert.Contains(tagId, thread.TagIds);
				Assert.True(ThreadStatus.IsThreadRead(thread));

				Assert.True(CommentEditHelper.SaveEdits(null, manager, thread, new ThreadEditState { Status = NoteStatus.Resolved }, true, out _, out _));
				CommentManager.RemoveCommentManager(ann);
				var read = CommentManager.Get(project.Open()).FindThread(thread.Id);
				Assert.Equal(NoteStatus.Resolved, read.Status);
				Assert.Equal("Bob", read.AssignedUser);
				Assert.Equal("Please look", read.Comments[1].Contents.InnerText);
				CommentManager.RemoveCommentManager(ann);
			}
		}

		/// <summary>
		/// Adds a conflict note at GEN 1:1 holding the change it could not apply ("beginning" to
		/// "start"), with the change accepted meanwhile (the verse's text after "\v 1 ").
		/// </summary>
		private static CommentThread AddConflict(ScrText ann, CommentManager manager, string id, string accepted)
		{
			var conflict = new Comment(ann.User) { Thread = id, VerseRefStr = "GEN 1:1", Type = NoteType.Conflict };
			var doc = new System.Xml.XmlDocument { PreserveWhitespace = true };
			doc.LoadXml("<Contents><language><p>\\v 1 In the <strikethrough>beginning</strikethrough><bold>start</bold>.</p></language></Contents>");
			conflict.Contents = doc.DocumentElement;
			conflict.AcceptedChangeXmlStr = "<language><p>\\v 1 " + accepted + "</p></language>";
			manager.AddComment(conflict);
			return manager.FindThread(id);
		}

		[Fact]
		public void ConflictResolvedByMergingTheVerse()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var manager = CommentManager.Get(ann);
				// The text accepted meanwhile changed "In" to "At". The merge keeps both changes.
				var thread = AddConflict(ann, manager, "conflict1", "<strikethrough>In</strikethrough><bold>At</bold> the beginning.");

				Assert.True(CommentEditHelper.SaveEdits(null, manager, thread, new ThreadEditState { ConflictResolution = "merged" }, true, out _, out _));
				string text = ann.GetText(new VerseRef("GEN 1:1", ann.Settings.Versification), true, true);
				Assert.Contains("\\v 1 At the start.", text);
				Assert.Contains("\\v 2 The earth.", text);
				Assert.Equal("merged", manager.FindThread("conflict1").LastComment.ConflictResolutionAction);
				CommentManager.RemoveCommentManager(ann);
			}
		}

		[Fact]
		public void ConflictThatCannotBeMergedLeavesTheVerse()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var manager = CommentManager.Get(ann);
				// Both sides changed "beginning", to "start" and to "origin": there is no merged text.
				var thread = AddConflict(ann, manager, "conflict2", "In the <strikethrough>beginning</strikethrough><bold>origin</bold>.");

				CommentEditHelper.SaveEdits(null, manager, thread, new ThreadEditState { ConflictResolution = "merged" }, true, out _, out _);
				Assert.Contains("\\v 1 In the beginning.", ann.GetText(new VerseRef("GEN 1:1", ann.Settings.Versification), true, true));
				Assert.NotEqual("merged", manager.FindThread("conflict2").LastComment.ConflictResolutionAction);
				CommentManager.RemoveCommentManager(ann);
			}
		}

		[Fact]
		public void ContentsToAndFromHtml()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var thread = NewThread(ann, "x");
				var comment = thread.Comments[0];
				comment.SetContentsFromHtml("<p>Look <b>here</b>, <i>there</i> and <span lang=\"fr\">ici</span>; see GEN 1:2</p>");
				string xml = comment.Contents.InnerXml;
				Assert.Contains("<bold>here</bold>", xml);
				Assert.Contains("<italic>there</italic>", xml);
				Assert.Contains("<language name=\"fr\">ici</language>", xml);

				ScriptureLinksHelper.Initialize(new[] { ann });
				string html = comment.GetContentsAsHtml(thread, true, false, false);
				Assert.StartsWith("<blockquote", html);
				Assert.Contains("<b>here</b>", html);
				Assert.Contains("<i>there</i>", html);
				Assert.Contains("href=\"goto:GEN 1:2|" + thread.Id, html);
				CommentManager.RemoveCommentManager(ann);
			}
		}

		[Fact]
		public void TagsAndNoteLanguagesAreSavedAndReadBack()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var tags = CommentTags.Get(ann);
				tags.AddOrUpdate(new CommentTag("Key term", "02star1"));
				tags.Save();
				var languages = NoteLanguages.Get(ann);
				languages.AddLanguage("fr", "French", "Arial", 12, "", "fr", false);
				languages.Save();
				PersistedProjectFile.ClearCacheForProject(ann);

				ScrText again = project.Open();
				var tag = CommentTags.Get(again).GetAllTags().Single(t => t.Name == "Key term");
				Assert.Equal("02star1", tag.Icon);
				Assert.True(tag.Id > CommentTag.toDoTagId);
				Assert.Contains("French", File.ReadAllText(Path.Combine(project.Dir, NoteLanguages.noteLanguagesFile)));
				Assert.True(NoteLanguages.Get(again).IsKnownLanguage("fr"));
			}
		}

		[Fact]
		public void NoteCopiedToSecondProject()
		{
			using (var project = new TestProject())
			{
				string dir2 = Path.Combine(project.Folder, "TP2");
				Directory.CreateDirectory(dir2);
				File.WriteAllText(Path.Combine(dir2, "Settings.xml"), File.ReadAllText(Path.Combine(project.Dir, "Settings.xml"))
					.Replace("TPJ", "TP2").Replace(project.Id, "1123456789abcdef0123456789abcdef01234567"));
				File.Copy(Path.Combine(project.Dir, "01GENTPJ.SFM"), Path.Combine(dir2, "01GENTP2.SFM"));
				ScrTextCollection.Initialize(project.Folder);
				ScrText ann = project.Open();
				ScrText second = new XmlProjectScrText(new ProjectName(dir2), TestProject.Ann);
				var thread = NewThread(ann, "Shared remark");

				CommentManager.CreateMultiScrTextComment(thread.Comments[0], new List<ScrText> { second }, true, ann);
				CommentManager.RemoveCommentManager(second);
				var copy = CommentManager.Get(second).FindThreads(t => true, false, false).Single();
				Assert.NotEqual(thread.Id, copy.Id);
				Assert.Equal("[Projects: TP2] Shared remark", copy.Comments[0].Contents.InnerText);
				Assert.Equal("beginning", copy.Comments[0].SelectedText);
				Assert.True(ThreadStatus.IsThreadRead(copy));
				CommentManager.RemoveCommentManager(ann);
				CommentManager.RemoveCommentManager(second);
			}
		}

		/// <summary>Adds the tag "Grammar" to the project's tags and gives it.</summary>
		private static CommentTag AddGrammarTag(ScrText scrText)
		{
			var tags = CommentTags.Get(scrText);
			tags.AddOrUpdate(new CommentTag("Grammar", "04grammar1"));
			tags.Save();
			return tags.GetAllTags().Single(t => t.Name == "Grammar");
		}

		[Fact]
		public void ThreadsFilteredAndMarkedRead()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var grammar = AddGrammarTag(ann);
				var manager = CommentManager.Get(ann);
				var plain = NewThread(ann, "About the spelling");
				var tagged = NewThread(ann, "About the grammar");
				tagged.AssignedUser = "Bob";
				tagged.Comments[0].TagsAddedIds = new[] { grammar.Id };
				plain.Status = NoteStatus.Resolved;
				var threads = new[] { plain, tagged };

				Func<ThreadFilter, string[]> accepted = f => { f.Initialize(); return threads.Where(f.Accept).Select(t => t.Id).ToArray(); };
				Assert.Equal(new[] { tagged.Id }, accepted(new StatusFilter(StatusFilter.StatusTypes.Unresolved)));
				Assert.Equal(new[] { plain.Id }, accepted(new StatusFilter(StatusFilter.StatusTypes.Resolved)));
				Assert.Equal(new[] { tagged.Id }, accepted(new UserFilter(UserFilter.UserActionType.Assigned, "Bob")));
				Assert.Equal(new[] { tagged.Id }, accepted(new TagFilter(new List<ScrText> { ann }, grammar)));
				Assert.Equal(new[] { tagged.Id }, accepted(new FindTextFilter("grammar")));
				Assert.Equal(2, accepted(new DateFilter(DateFilter.DateTypes.Created, DateTimeOffset.Now.Date, DateTimeOffset.Now.Date)).Length);
				Assert.Empty(accepted(new DateFilter(DateFilter.DateTypes.Created, DateTimeOffset.Now.AddDays(-3), DateTimeOffset.Now.AddDays(-2))));

				Assert.Equal(threads.Select(t => t.Id), accepted(new StatusFilter(StatusFilter.StatusTypes.Unread)));
				ThreadStatus.MarkThreadRead(plain);
				Assert.Equal(new[] { plain.Id }, accepted(new StatusFilter(StatusFilter.StatusTypes.Read)));
				Assert.Equal(TagReadStatus.Read, plain.ReadStatus);

				using (var adapter = new ThreadFilterSelectionAdapter(ann))
				{
					var filter = new CompoundFilter<CommentThread>(false, null, "Open grammar notes",
						new StatusFilter(StatusFilter.StatusTypes.Unresolved), new FindTextFilter("grammar"), new UserFilter(UserFilter.UserActionType.Assigned, "Bob"));
					adapter.SetCompoundFilter(adapter.ConvertToFilter(adapter.ConvertFromFilter(filter)));
					Assert.Equal(new[] { tagged.Id }, threads.Where(adapter.Accept).Select(t => t.Id));
					adapter.UpdateBookFilter(new BookSet(1));
					Assert.True(adapter.AcceptReference(new VerseRef("GEN 1:1", ann.Settings.Versification)));
					adapter.UpdateBookFilter(new BookSet(2));
					Assert.False(adapter.AcceptReference(new VerseRef("GEN 1:1", ann.Settings.Versification)));
					Assert.Empty(threads.Where(adapter.Accept));
				}
				CommentManager.RemoveCommentManager(ann);
			}
		}

		[Fact]
		public void TagAndDatePartsOfANotesFilterWorkThroughTheAdapter()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var grammar = AddGrammarTag(ann);
				var plain = NewThread(ann, "Plain");
				var tagged = NewThread(ann, "Tagged");
				tagged.Comments[0].TagsAddedIds = new[] { grammar.Id };

				using (var adapter = new ThreadFilterSelectionAdapter(ann))
				{
					var filter = new CompoundFilter<CommentThread>(false, null, "Grammar today", new TagFilter(new List<ScrText> { ann }, grammar),
						new DateFilter(DateFilter.DateTypes.Created, DateTimeOffset.Now.Date, DateTimeOffset.Now.Date));
					adapter.SetCompoundFilter(filter);
					Assert.Equal(new[] { tagged.Id }, new[] { plain, tagged }.Where(adapter.Accept).Select(t => t.Id));
					Assert.Equal(filter, adapter.ConvertToFilter(adapter.ConvertFromFilter(filter)));
				}
				CommentManager.RemoveCommentManager(ann);
			}
		}

		[Fact]
		public void CopiesAndFilesOfAnotherUserAreNotLoaded()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				NewThread(ann, "Mine");
				CommentManager.RemoveCommentManager(ann);
				string notes = File.ReadAllText(Path.Combine(project.Dir, "Notes_Ann.xml"));
				File.WriteAllText(Path.Combine(project.Dir, "Notes_Ann(2).xml"), notes);
				File.WriteAllText(Path.Combine(project.Dir, "Notes_Ann_copy1.xml"), notes);
				File.WriteAllText(Path.Combine(project.Dir, "Notes_Carl.xml"), notes);

				Assert.Equal(new[] { "Ann" }, CommentManager.UsersWithComments(ann));
				Assert.Single(CommentManager.Get(ann).AllComments);
				CommentManager.RemoveCommentManager(ann);
			}
		}

		[Fact]
		public void ReplyMakesAReadThreadUnread()
		{
			using (var project = new TestProject())
			{
				ScrText ann = project.Open();
				var thread = NewThread(ann, "Question");
				ThreadStatus.MarkThreadRead(thread);
				Assert.True(ThreadStatus.IsThreadRead(thread));

				var reply = thread.AddNewComment();
				reply.AddTextToContent("Answer", false);
				Assert.False(ThreadStatus.IsThreadRead(thread));
				ThreadStatus.MarkThreadRead(thread);
				Assert.True(ThreadStatus.IsThreadRead(thread));
				CommentManager.RemoveCommentManager(ann);
			}
		}
	}
}
