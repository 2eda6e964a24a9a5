using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using NetLoc;
using Paratext.Data.Plugins;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Terms;
using PtxUtils;
using PtxUtils.Progress;
using PtxUtils.Xml;
using SIL.Scripture;

namespace Paratext.Data.ProjectComments
{
	/// <summary>Design points:
	/// <para>Two basic kinds of comments:</para>
	/// <list type="bullet">
	/// <item>Community Checking: Verse-based</item>
	/// <item>Translation Notes: Point-in-space-based (so that it can be annotated on OT data like the Hebrew translation).</item>
	/// </list>
	/// </summary>
	/// <remarks>Only available to programs licensed for the ParatextData.dll API.</remarks>
	public class CommentManager : ICommentManager
	{
		/// <summary>Prefix of old legacy comment files.</summary>
		public const string legacyCommentFilePrefix = "Comments_";
		/// <summary>Prefix of comment files.</summary>
		public const string noteFilePrefix = "Notes_";
		/// <summary>
		/// Matches user note files that look like copies, either a numbered duplicate such as
		/// Notes_x(2).xml or any name containing "copy", so that they are never loaded as a user's
		/// notes.
		/// </summary>
		private static readonly Regex commentCopyRegex = new Regex(
			string.Format(@"({0}.*\(\d+\)|.*copy.*).xml", noteFilePrefix),
			RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// One manager per project Guid, shared by every caller; access is guarded by locking this
		/// cache object.
		/// </summary>
		private static readonly WeakMRUCache<HexId, CommentManager> commentManagers =
			new WeakMRUCache<HexId, CommentManager>(0);
		/// <summary>
		/// Set only for a study Bible additions project whose settings project differs, so that
		/// FindThreads can append the base project's threads.
		/// </summary>
		private CommentManager baseCommentManager;

		/// <summary>
		/// Registers a rule so that Comment elements in each user's notes file are deserialized in
		/// parallel and appended to a single CommentList.
		/// </summary>
		static CommentManager()
		{
			// Set of rules on how notes are serialized from individual user Note files.
			// Usually in the form: Notes_{username}.xml
			var parallelDeserializer = new XmlParallelDeserializer<CommentList>();
			parallelDeserializer.AddParallelDeserializingRule<Comment>("Comment",
				(comments, objects) => comments.AddRange(objects.Cast<Comment>()));
			Memento.AddParallelDeserializer(parallelDeserializer);
		}

		#region Member data
		private readonly ScrText scrText;
		/// <summary>
		/// Replaced with a new list on every Load, never cleared in place, so that lists already
		/// handed out stay unchanged.
		/// </summary>
		private CommentList allComments = new CommentList();
		/// <summary>List of all threads - I finally realized a cache was justified here.</summary>
		private readonly List<CommentThread> allThreadsCache = new List<CommentThread>();
		/// <summary>
		/// Guards allComments, allThreadsCache and the load time; Load is reentrant from
		/// LoadIfChanged because C# locks are reentrant.
		/// </summary>
		private readonly object syncObject = new object();
		/// <summary>
		/// LoadIfChanged compares its count with the files on disk, so a file added or removed
		/// since the last load forces a reload.
		/// </summary>
		private readonly HashSet<string> loadedFiles = new HashSet<string>();
		private DateTime lastLoadTIme;
		#endregion

		/// <summary>
		/// Raised when a thread changes or any comment within a thread is added, changed, or deleted.
		/// </summary>
		public event Action<CommentThread> ThreadUpdated;

		private CommentManager(ScrText scrText)
		{
			this.scrText = scrText;
			// A study Bible additions project shares its settings with a base project, whose notes
			// are reachable through its own manager.
			if (scrText.Settings.IsStudyBibleAdditions && scrText.SettingsScrText != scrText)
				baseCommentManager = Get(scrText.SettingsScrText);

			// Listen so we can update when writes happen.
			WriteLockManager.Default.AddChangeListener(ChangeListener,
				true, new WriteScope(), WriteLockManager.ListenerScopeTypes.Overlaps, false);
		}

		/// <summary>
		/// Gets the associated ScrText
		/// </summary>
		public ScrText ScrText => scrText;

		/// <summary>
		/// Gets the number of comments made for this ScrText.
		/// </summary>
		public int CommentCount => allComments.Count;

		/// <summary>
		/// Gets an enumerable of all comments made for this ScrText.
		/// </summary>
		public IEnumerable<Comment> AllComments => allComments;

		/// <summary>
		/// Get's an instance of the CommentManager class for the given ScrText.
		/// </summary>
		/// <param name="scrText">The ScrText</param>
		/// <returns>An instance of the CommentManager for the ScrText</returns>
		public static CommentManager Get(ScrText scrText)
		{
			// Find or create
			lock (commentManagers)
				return commentManagers.Get(scrText.Guid, scr =>
				{
					// Load runs inside the cache lock, so a second caller for the same project
					// waits and never sees a manager without its notes.
					var manager = new CommentManager(scrText);
					manager.Load();
					return manager;
				});
		}

		/// <summary>
		/// Removes a comment manager from memory. Usually you won't want to do this, but there are cases,
		/// such as after writing a host-required note with an installed text, where it is useful to get
		/// rid of the comment manager so that the note gets reloaded from disk before being processed.
		/// </summary>
		public static void RemoveCommentManager(ScrText scrText)
		{
			// Returns quietly for a null project or a null Guid, because the cache is keyed by the
			// Guid.
			if (scrText?.Guid == null)
				return;

			lock (commentManagers)
			{
				if (commentManagers.Get(scrText.Guid, null) == null)
					return;

				commentManagers.RemoveKey(scrText.Guid);
			}
		}

		/// <summary>
		/// Loads the comments from disk
		/// </summary>
		/// <remarks>You should only call this when forced to refresh, as it will throw
		/// away any in-memory data.</remarks>
		public void Load()
		{
			lock (syncObject)
			{
				// Listeners are told with a null thread before loading, which means every thread
				// must be treated as changed.
				this.allComments = new CommentList();
				this.allThreadsCache.Clear();
				ThreadUpdated?.Invoke(null);

				var fileManager = scrText.FileManager;

				// Load all user comments in parallel:
				ProgressUtils.RunInParallel(CommentFileNames(scrText), fileName =>
				{
					var comments = fileManager.GetXml<CommentList>(fileName);
					if (comments == null)
						return;

					// The parallel workers share the new list, so each AddRange locks it; notes
					// whose verse reference cannot be parsed are dropped.
					lock (allComments)
						allComments.AddRange(comments.Where(c => VerseRef.IsParseable(c.VerseRefStr)));
				});

				// Set after all files are read; LoadIfChanged reloads when any file is written
				// after this time.
				lastLoadTIme = DateTime.Now;
			}
		}

		/// <summary>
		/// Check if any comments have changed on disk, and update if they have.
		/// This is only called for old code not using WriteLockManager.
		/// </summary>
		public void LoadIfChanged()
		{
			lock (syncObject)
			{
				var commentFiles = CommentFileNames(scrText);

				// Nothing in this class removes entries from loadedFiles, and Load does not fill
				// it, so a count mismatch can trigger a reload.
				if (loadedFiles.Count != commentFiles.Count ||
				    commentFiles.Any(f => scrText.FileManager.GetLastWriteTime(f) > lastLoadTIme))
				{
					Load();
				}
			}
		}

		/// <summary>
		/// Given a ScrText, give back the list of comment file names on disk
		/// </summary>
		/// <returns>The list of comment file names as returned by the ScrText's FileManager</returns>
		public static List<string> CommentFileNames(ScrText scrText)
		{
			// Keeps only files whose name passes IsValidCommentFile, which excludes copies and
			// files written under another user's name.
			return scrText.FileManager.ProjectFiles(noteFilePrefix + "*.xml").Where(f => IsValidCommentFile(f, scrText))
				.ToList();
		}

		public static bool IsCommentFile(string fileName)
		{
			// This check is by name only; unlike IsValidCommentFile it does not open the file to
			// confirm the user.
			return fileName.StartsWith(noteFilePrefix, StringComparison.OrdinalIgnoreCase) &&
				fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) &&
				!commentCopyRegex.IsMatch(fileName);
		}

		public static IEnumerable<string> UsersWithComments(ScrText scrText)
		{
			// Null user names are skipped, although every name kept by CommentFileNames already
			// yields a non-null name.
			return CommentFileNames(scrText).Select(UserNameFromFileName).Where(userName => userName != null);
		}

		/// <summary>
		/// Add a comment to the manager
		/// It isn't persisted to disk until you call Save.
		/// </summary>
		/// <param name="comment">The comment to be added</param>
		public void AddComment(Comment comment)
		{
			lock (syncObject)
			{
				allComments.Add(comment);
				// When the comment's thread is cached, the thread is updated in place; when it is
				// a new thread, the whole cache is cleared so the next FindThreads rebuilds it.
				var thread = allThreadsCache.Find(t => t.Id == comment.Thread);
				if (thread != null)
				{
					ThreadUpdated?.Invoke(thread);
					// The same Comment object may already be in the cached thread, so it is added
					// only once.
					if (!thread.Comments.Contains(comment))
						thread.Comments.Add(comment);
				}
				else
					allThreadsCache.Clear();
			}
		}

		/// <summary>
		/// Remove a comment from the manager
		/// It isn't persisted to disk until you call Save.
		/// </summary>
		public void RemoveComment(Comment comment)
		{
			lock (syncObject)
			{
				// Removal from the master list matches on Id, but removal from the cached thread
				// matches on the object itself.
				allComments.RemoveAll(c => c.Id == comment.Id);
				var thread = allThreadsCache.Find(t => t.Id == comment.Thread);
				if (thread != null)
				{
					ThreadUpdated?.Invoke(thread);
					thread.Comments.Remove(comment);
					// A thread left empty would still appear in the cache, so the cache is cleared
					// to drop it.
					if (!thread.Comments.Any())
						allThreadsCache.Clear();
				}
			}
		}

		/// <summary>
		/// Remove comments from the manager with a filter
		/// </summary>
		/// <param name="filter">A function that returns true if the comment should be removed</param>
		public void RemoveComments(Func<Comment, bool> filter)
		{
			lock (syncObject)
			{
				// A bulk removal can affect any thread, so the cache is rebuilt and listeners get
				// null for "everything changed".
				allComments.RemoveAll(c => filter(c));
				allThreadsCache.Clear();
				ThreadUpdated?.Invoke(null);
			}
		}

		/// <summary>
		/// Save earlier gotten comments. The user parameter is optional, and defaults to the current user name.
		/// </summary>
		///p ublic so Net Paratext's Delta functionality can write merged comments to disk directly
		public void SaveUser(string username, bool notify = true)
		{
			CommentList filteredComments;
			// The lock covers only the snapshot; writing the file happens outside it to avoid
			// holding the lock during disk I/O.
			lock (syncObject)
				filteredComments = new CommentList(allComments.Where(comment => comment.User == username));

			var fileName = GetUserFileName(username);
			scrText.FileManager.SetXml(filteredComments, fileName);
			// Recorded before notifying so that the write this method just made is not seen as an
			// external change.
			loadedFiles.Add(fileName);
			lastLoadTIme = DateTime.Now;

			if (!notify)
				return;

			// Just notify if, hopefully, the default was saved, not on explicit add/remove/edit.
			// Kind of a hack because we don't have a real easy way to get this lock right now and so are
			// guessing what exactly is happening.
			// Comment receivers should be good with this. They will just get notified twice when notes are saved
			// automatically for an operation like 'New Conflicting Threads', if they listen to WriteLockManager
			var @lock = WriteLockManager.Default.ObtainLock(WriteScope.ProjectFile(scrText, fileName), "CommentManager", null, false);
			// A null lock, meaning one could not be obtained, skips the notification; the file has
			// already been written.
			@lock?.ReleaseAndNotify();
		}

		/// <summary>
		/// Overload of Save() that applies to study Bible and regular versions.
		///
		/// Gets the current user name from the scrText.User.
		/// </summary>
		public void Save(bool notify = true)
		{
			SaveUser(scrText.User.Name, notify);
		}

		/// <summary>
		/// Gets the file name this manager will use to load/save comments for the current user in a project
		/// (an explicit username may be provided).
		/// </summary>
		public string GetUserFileName(string username = null)
		{
			// For example, a user named abc maps to Notes_abc.xml; a null name falls back to the
			// project's current user.
			return noteFilePrefix + (username ?? scrText.User.Name) + ".xml";
		}

		/// <summary>
		/// Given an thread ID, find the thread (null if not found).
		/// The thread is given its own copies of the relevant comments, not the cached ones that the CommentManager has.
		/// </summary>
		public CommentThread FindThread(string threadId)
		{
			// A new thread is built from new lists on each call, so sorting and changes do not
			// touch the cached threads.
			var thread = new CommentThread();
			thread.ScrText = scrText;
			lock (syncObject)
			{
				thread.Comments.AddRange(allComments.Where(comment => comment.Thread == threadId));
			}

			// Null means no comment carries this thread id; an empty thread is never returned.
			if (thread.Comments.Count == 0)
				return null;

			thread.Comments.Sort();
			return thread;
		}

		/// <summary>
		/// This function finds all threads matching a particular filter.
		/// The threads are given their own copies of the relevant comments, not the cached ones that the CommentManager has.
		/// </summary>
		/// <param name="shouldThreadBeIncluded">Test function that returns true if thread should be returned, false otherwise</param>
		/// <param name="activeOnly">Only include threads that contain at least one non-deleted comment.</param>
		/// <param name="includeBaseTextNotes">include notes from the base text of an SBA project</param>
		/// <returns>The enumerable list of threads</returns>
		/// <remarks>Since these are copies of comments stored in the CommentManager, you probably want to
		/// store the threads, not the comments, if you keep track of them at all.</remarks>
		public IEnumerable<CommentThread> FindThreads(Func<CommentThread, bool> shouldThreadBeIncluded,
			bool activeOnly = false, bool includeBaseTextNotes = false)
		{
			return FindThreads(activeOnly, includeBaseTextNotes).Where(shouldThreadBeIncluded);
		}

		/// <summary>
		/// This function finds all threads. The threads are given their own copies of the relevant comments,
		/// not the cached ones that the CommentManager has.
		/// </summary>
		/// <param name="activeOnly">Only include threads that contain at least one non-deleted comment.</param>
		/// <param name="includeBaseTextNotes">include notes from the base text of an SBA project</param>
		/// <returns>The list of threads. It can be in any order.</returns>
		/// <remarks>Since these are copies of comments stored in the CommentManager, you probably want to
		/// store the threads, not the comments, if you keep track of them at all.</remarks>
		public List<CommentThread> FindThreads(bool activeOnly = false, bool includeBaseTextNotes = false)
		{
			lock (syncObject)
			{
				// An empty cache means it was invalidated, so it is rebuilt from every comment in
				// thread order.
				if (allThreadsCache.Count == 0)
				{
					allThreadsCache.AddRange(SortAndGroupThreads(allComments));
				}

				// With activeOnly, threads whose comments are all deleted are left out.
				var results = allThreadsCache.Where(t => !activeOnly || t.Comments.Any(c => !c.Deleted));

				// Base project threads are added without caching them and without passing
				// includeBaseTextNotes, so only one level is followed.
				if (includeBaseTextNotes && baseCommentManager != null)
					results = results.Concat(baseCommentManager.FindThreads(activeOnly));

				// The query is materialized inside the lock so that later cache changes do not
				// affect the result.
				return results.ToList();
			}
		}

		/// <summary>
		/// Find all users that have commented on a ScrText.
		/// </summary>
		/// <returns>List of unique users</returns>
		public List<string> FindUniqueUsers()
		{
			return FindThreads().SelectMany(ct => ct.Comments).Select(c => c.User).Distinct().ToList();
		}

		/// <summary>
		/// Create a note attached to a biblical term. (Currently only valid in a Study Bible project.)
		/// </summary>
		/// <param name="term"></param>
		public CommentThread CreateBiblicalTermNote(Term term)
		{
			// Throws if the term has no verse references; the note is anchored to the first one,
			// converted to this project's versification.
			var vRef = term.VerseRefs().First();
			vRef.ChangeVersification(scrText.Settings.Versification);
			var anchor = new ScriptureSelection(vRef, "", 0, "", "");

			TermNoteHeadingInfo extraInfo = new TermNoteHeadingInfo(term.Lemma,
																	term.Language,
																	term.Transliteration,
																	term.Gloss);
			var thread = CreateThread(scrText, anchor, NoteStatus.Todo, CommentTag.BiblicalTermTag, extraInfo,
				term.Id, true);
			// The thread id is replaced with a fixed form derived from the term id, so every note
			// on one term shares the same id.
			thread.Comments[0].Thread = "BT_" + term.Id;
			return thread;
		}

		/// <summary>
		/// Create a new thread of comments associated with a particular ScriptureSelection.
		/// </summary>
		/// <param name="textScrText">The ScrText this thread is associated with</param>
		/// <param name="anchor">The verse and location in the verse this thread is associated with</param>
		/// <param name="status">The status of the new thread (e.g. todo, resolved, etc.)</param>
		/// <param name="tagToApply">The tag to apply to the first comment (optional)</param>
		/// <param name="extraHeadingInfo"></param>
		/// <returns>A CommentThread</returns>
		public CommentThread CreateThread(ScrText textScrText, ScriptureSelection anchor, Enum<NoteStatus> status, CommentTag tagToApply,
			TermNoteHeadingInfo extraHeadingInfo, string biblicalTermId, bool hideNoteInText)
		{
			// A null versification on the anchor is accepted; any other value must equal the
			// project's versification.
			if (anchor.VerseRef.Versification != null && !anchor.VerseRef.Versification.Equals(textScrText.Settings.Versification))
				throw new ArgumentException("Versification of anchor reference must be the same as the project versification.");

			// The start and end references must be identical, so a selection may not span more
			// than one verse.
			if (!anchor.VerseRef.Equals(anchor.EndVerseRef))
				throw new ArgumentException("Anchor must not cross verse boundary.");

			// A backslash would begin a USFM marker, so the selected text must be plain text.
			if (anchor.SelectedText.Contains('\\'))
				throw new ArgumentException("Anchor selected text must not contain markers.");

			// Runs after validation and before the comment copies the selection's fields, so any
			// change it makes is carried into the note.
			CommentUtils.AdjustNoteSelection(textScrText, anchor);

			var result = CreateThread(textScrText, anchor, status);

			if (tagToApply != null)
				result.LastComment.TagsAdded = new[] { tagToApply.Id.ToString() };

			if (extraHeadingInfo != null)
				result.ExtraHeadingInfo = extraHeadingInfo;

			if (biblicalTermId != null)
				result.BiblicalTermId = biblicalTermId;

			result.Comments[0].HideInTextWindow = hideNoteInText;

			return result;
		}

		public CommentThread CreateThread(ScrText textScrText, ScriptureSelection scriptureSelection, Enum<NoteStatus> status)
		{
			// The thread belongs to the project's joined text for this book, while
			// ContextScrTextName records the text the user was viewing.
			var counterpartText = scrText.GetJoinedText(scriptureSelection.VerseRef.BookNum);

			var comment = new Comment(scrText.User);
			comment.VerseRefStr = scriptureSelection.VerseRef.Text;
			comment.StartPosition = scriptureSelection.StartPosition;
			comment.SelectedText = scriptureSelection.SelectedText;
			comment.Status = status;
			comment.ContextBefore = scriptureSelection.ContextBefore;
			comment.ContextAfter = scriptureSelection.ContextAfter;
			// The verse USFM is stored with the note; a null result becomes an empty string so the
			// field is never null.
			comment.Verse = textScrText.Parser.GetVerseUsfmText(scriptureSelection.VerseRef, true, true) ?? string.Empty;

			return new CommentThread { ScrText = counterpartText, ContextScrTextName = textScrText.Name, Comments = { comment } };
		}

		#region Static Methods
		/// <summary>
		/// Returns true if the file name is likely to be vote file.  e.g,
		///     "Notes_jojojo.xml" true
		///     "Notes_jojojo(2).xml false
		///     "Notes_jojojo_copy1.XML" false
		///     "Notes_Jo_Jo_Jo.txt" false
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="scrText">scrText that has comments</param>
		/// <returns>true if valid </returns>
		public static bool IsValidCommentFile(string fileName, ScrText scrText)
		{
			if (commentCopyRegex.IsMatch(fileName))
				return false;

			string userName = UserNameFromFileName(fileName);
			if (userName == null)
				return false; // extra files in the directory perhaps?

			// Accepts a name that does not exist yet, and any file in a global consultant notes
			// project; otherwise the User attribute inside the file must match the name after the
			// prefix, ignoring case.
			return !scrText.FileManager.Exists(fileName) || scrText.Settings.TranslationInfo.Type == ProjectType.GlobalConsultantNotes ||
				userName.Equals(UserNameUsedInCommentFile(fileName, scrText), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Pulls the user name from the *.xml path returning null if path is not ".*[\][/]Notes_(user).xml"
		/// Does not work if it is a versioned file, i.e. viewing an old revision.
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns>user name if passed a comment file name, or null</returns>
		public static string UserNameFromFileName(string filePath)
		{
			// The prefix may appear after a folder path, so the user name is the part between the
			// prefix and the final ".xml".
			int commentIndex = filePath.IndexOf(noteFilePrefix, StringComparison.OrdinalIgnoreCase);
			if (commentIndex != -1 && filePath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
			{
				int userIndex = commentIndex + noteFilePrefix.Length;
				// For example, "dir/Notes_abc.xml" gives a start index after the prefix and drops
				// the 4 characters of ".xml", leaving "abc".
				return filePath.Substring(userIndex, filePath.Length - userIndex - 4);
			}
			return null;
		}

		public static void CreateMultiScrTextComment(Comment comment, List<ScrText> scrTexts,
			bool isInitialComment, ScrText scrText)
		{
			var projectListText = string.Join(", ", scrTexts.Select(scr => scr.Name));

			// When copying a reply, the source project is added to the front of the list if it is
			// not already there, so readers see every project involved.
			if (!isInitialComment && !scrTexts.Contains(scrText))
				projectListText = scrText.Name + ", " + projectListText;

			projectListText = string.Format(Localizer.Str("ParatextCommentManager_1", "[Projects: {0}] "), projectListText);

			var currDateTimeOffset = DateTimeOffset.Now;

			var commentTags = CommentTags.Get(scrText);
			foreach (var currScrText in scrTexts)
			{
				// A reply is not copied back into the source project, which already holds the
				// original.
				if (!isInitialComment && currScrText == scrText) continue;

				var commentManager = DependencyLookup.Get<ICommentManager>(currScrText);
				var currComment = (Comment) comment.Clone();
				if (!isInitialComment)
				{
					// A reply copy gets the current time and the posting user; one timestamp is
					// used for every project so the copies match.
					currComment.DateTime = currDateTimeOffset;
					currComment.User = scrText.User.Name;
				}

				if (currScrText != scrText)
				{
					// The selection is only valid in the original project, so convert to this one.
					var vRef = comment.VerseRef;
					// ChangeVersification acts on the local copy, so the original comment keeps
					// its own reference.
					vRef.ChangeVersification(currScrText.Settings.Versification);
					currComment.VerseRefStr = vRef.Text;
					currComment.Verse = currScrText.Parser.GetVerseUsfmText(vRef, true, true) ?? string.Empty;

					// Transfer tags to the new project.
					if (currComment.TagsAdded != null)
					{
						var currCommentTags = CommentTags.Get(currScrText);
						// Tags are mapped by their definition in the source project, then looked
						// up by name or icon in the target, falling back to To Do.
						currComment.TagsAddedIds = comment.TagsAddedIds
							.Select(commentTags.Get)
							.Select(currCommentTags.FindMatchingTag)
							.ToArray();
					}
				}

				var contents = currComment.Contents;
				var text = FindFirstTextNode(contents);
				if (text != null)
				{
					// The project list is put in front of the first non-whitespace text node; if
					// the contents have no text node, no prefix is added.
					text.InnerText = projectListText + text.InnerText;
					currComment.Contents = contents;
				}

				// Each copy starts a new thread, so the copies in different projects are never
				// linked by id.
				currComment.Thread = Guid.NewGuid().ToString();
				commentManager.AddComment(currComment);

				var thread = commentManager.FindThread(currComment.Thread);
				// No need to show the posting user as the change owner in the new projects.
				// (There may be a way to fix the color problem, but for now remove the icon as
				// it is confusing.)
				thread.AssignedUser = "";

				// The new thread is marked read so the posting user is not told about their own
				// copies.
				ThreadStatus.MarkThreadRead(thread);
				commentManager.Save(true);
			}
		}

		/// <summary>
		/// Reload the comments as needed.
		/// </summary>
		/// <param name="writeLock">lock (if available)</param>
		/// <param name="writeScope">description of changes to project files</param>
		private void ChangeListener(WriteLock writeLock, WriteScope writeScope)
		{
			// Once the project is gone, the listener and the cached manager are removed so that
			// neither outlives it.
			if (!ScrTextCollection.IsPresent(scrText))
			{
				WriteLockManager.Default.RemoveChangeListener(ChangeListener);
				lock (commentManagers)
					commentManagers.RemoveKey(scrText.Guid);
				return; // We could be closed so no need to be notified any more
			}

			// Any write that overlaps the project data throws away the in-memory notes and reloads
			// from disk.
			if (writeScope.Contains(WriteScope.ProjectData(scrText)))
				Load();
		}

		/// <summary>
		/// Grouping works by adjacency, so it relies on the comment sort order placing all comments
		/// of one thread together.
		/// </summary>
		private IEnumerable<CommentThread> SortAndGroupThreads(IEnumerable<Comment> comments)
		{
			var sortedComments = comments.ToList();
			sortedComments.Sort();

			CommentThread thread = null;
			foreach (var comment in sortedComments)
			{
				// A change of thread id closes the current group; each group is returned when the
				// next one starts.
				if (thread == null || comment.Thread != thread.Id)
				{
					if (thread != null)
						yield return thread;

					thread = new CommentThread();
					thread.ScrText = scrText;
				}

				thread.Comments.Add(comment);
			}

			if (thread != null)
				yield return thread;
		}

		/// <summary>
		/// Preforms a naive user name search on the provided comment file without loading the comments
		/// This saves about 150-200 ms for each comment file when doing the standard check
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="scrText"></param>
		/// <returns>null if no user name can be found</returns>
		private static string UserNameUsedInCommentFile(string fileName, ScrText scrText)
		{
			using (var reader = scrText.FileManager.OpenFileForRead(fileName))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// This is a plain text scan, not an XML parse: the first User=" attribute on
					// any line is taken as the file's owner.
					var startIdx = line.IndexOf("User=\"", StringComparison.Ordinal);
					if (startIdx >= 0)
					{
						// 6 is the length of User=", so the name begins right after the opening
						// quote.
						startIdx += 6;
						var endIdx = line.IndexOf("\"", startIdx, StringComparison.Ordinal);
						if (endIdx >= 0)
						{
							return line.Substring(startIdx, endIdx - startIdx);
						}
					}
				}
			}

			return null;
		}

		private static XmlText FindFirstTextNode(XmlNode start)
		{
			var node = start;
			// Walks down the first non-whitespace child at each level; a branch that ends without
			// a text node returns null.
			while (!(node is XmlText))
			{
				node = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => !(n is XmlWhitespace));
				if (node == null)
					return null;
			}

			return (XmlText) node;
		}
		#endregion
	}
}
