using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.ProjectProgress;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// This defines the order that translation consultants would like the person doing the translation to
	/// work on the books. 
	/// </summary>
	public class TranslationPriorities : PersistedProjectFile
	{
		/// <summary/>
		public const string fileName = "TranslationPriorities.xml";

		/// <summary>
		/// Set by ReadFromDisk and never null afterwards, because an empty list takes the place of
		/// a missing file.
		/// </summary>
		private TranslationPrioritiesList translationPriorities;

		/// <summary>
		/// Initializes a new instance of the <see cref="TranslationPriorities"/> class.
		/// </summary>
		private TranslationPriorities(ScrText scrText) : base(scrText, fileName)
		{
			// Loading happens when the object is built, so an instance from Get already holds
			// data.
			Reload();
		}

		#region Methods
		/// <summary/>
		public static TranslationPriorities Get(ScrText scrText)
		{
			// There is one cached instance per project and file name; the constructor is private
			// so callers go through this.
			return FromCache(scrText, fileName, f => new TranslationPriorities(scrText));
		}
		#endregion

		#region PersistedProjectFile implementation
		/// <summary/>
		protected override void ReadFromDisk()
		{
			// A missing or unreadable file gives an empty list instead of null.
			translationPriorities = ReadFile<TranslationPrioritiesList>() ?? new TranslationPrioritiesList();
		}

		/// <summary/>
		protected override void WriteToDisk()
		{
			SaveFile(translationPriorities);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets the priorities that have at least one book.
		/// </summary>
		public IEnumerable<TranslationPriority> DefinedPriorities =>
			translationPriorities.TranslationPriorities.Where(tp => tp.BookPriorities.Count > 0);

		/// <summary>
		/// Gets the list of all the priorities (whether or not they have any books).
		/// </summary>
		public List<TranslationPriority> AllPriorities => translationPriorities.TranslationPriorities;

		/// <summary/>
		public TranslationPrioritiesList PrioritiesList => translationPriorities;

		/// <summary>
		/// Returns the priority that contains any books that aren't included in any other priority.
		/// </summary>
		public TranslationPriority UnprioritizedBooks
		{
			// Builds a new result on each call from the planned books, removing what the
			// priorities already cover; changes to it are never saved.
			get
			{
				var unprioritizedBooks = new TranslationPriority();
				unprioritizedBooks.BookPriorities.AddRange(scrText.Progress.PlannedBooks.SelectedBookIds
					.Select(id => new BookPriority(id)));
				foreach (var tp in translationPriorities.TranslationPriorities)
				{
					foreach (BookPriority prioritizedBook in tp.BookPriorities)
					{
						// A book with no chapter selection is prioritized as a whole, so it drops
						// out completely.
						if (string.IsNullOrEmpty(prioritizedBook.SelectedChapters))
							unprioritizedBooks.BookPriorities.RemoveAll(
								b => b.BookNum == prioritizedBook.BookNum);
						else
						{
							var unprioritizedBook = unprioritizedBooks.BookPriorities.SingleOrDefault(
								b => b.BookNum == prioritizedBook.BookNum);
							if (unprioritizedBook != null)
							{
								unprioritizedBook.RemoveChapters(prioritizedBook.SelectedChapters,
									scrText.Settings.Versification.GetLastChapter(prioritizedBook.BookNum));
								// An empty string means every chapter was taken by priorities;
								// null is kept for a whole book.
								if (unprioritizedBook.SelectedChapters == "")
									unprioritizedBooks.BookPriorities.RemoveAll(
										b => b.BookNum == prioritizedBook.BookNum);
							}
						}
					}
				}
				return unprioritizedBooks;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Updates the selected chapters for the clicked book to the specified value, removing the selection from
		/// where it might also appear in other portions.
		/// </summary>
		/// <param name="groupIndex">Index of the translation priority group</param>
		/// <param name="bookIndex">Index of the book in the given group</param>
		/// <param name="updatedBook">The book with the updated chapter selection</param>
		/// <param name="newChapters">The new chapter selection</param>
		public void UpdateChaptersForBook(int groupIndex, int bookIndex, BookPriority updatedBook,
			List<int> newChapters)
		{
			// The chapter count comes from the project's versification and decides whether a
			// selection counts as the whole book.
			var lastChapterNum = scrText.Settings.Versification.GetLastChapter(updatedBook.BookNum);
			using (UpdateLock())
			{
				// If all chapters were cleared...
				if (newChapters.Count == 0)
				{
					// Remove this book from the group.
					AllPriorities[groupIndex].BookPriorities.RemoveAt(bookIndex);
				}
				else
				{
					// Selecting as many chapters as the book has is stored as null, meaning the
					// whole book.
					var completeBook = newChapters.Count == lastChapterNum;
					updatedBook.SelectedChapters =
						completeBook ? null : ListUtils.CreateRangeString(newChapters, (c => c.ToString()));

					// Remove this book from any other priority lists.
					for (int ip = 0; ip < AllPriorities.Count; ip++)
					{
						TranslationPriority priority = AllPriorities[ip];
						// Walking backwards keeps the earlier indices valid while entries are
						// removed.
						for (int ic = priority.BookPriorities.Count - 1; ic >= 0; ic--)
						{
							// Skip the clicked book itself.
							if (ip != groupIndex || ic != bookIndex)
							{
								// If this book priority list contains the same book...
								BookPriority bp = priority.BookPriorities[ic];
								if (bp.BookId == updatedBook.BookId)
								{
									if (completeBook)
										AllPriorities[ip].BookPriorities.RemoveAt(ic);
									else
									{
										bp.RemoveChapters(updatedBook.SelectedChapters, lastChapterNum);
										if (bp.SelectedChapters == "")
											priority.BookPriorities.RemoveAt(ic);
									}
								}
							}
						}
					}
				}
				// Groups with no names and no books are removed, which can change the group
				// indices the caller holds.
				AllPriorities.RemoveAll(d => (d.Names == null || d.Names.Count == 0)
					&& d.BookPriorities.Count == 0);
			}
		}

		/// <summary>
		/// Moves the given book priority from the given translation priority list to the given destination
		/// group.
		/// </summary>
		/// <param name="srcGroupIndex">Index of the group containing the book to be moved</param>
		/// <param name="destGroupIndex">Index of the target group</param>
		/// <param name="srcBookIndex">Index of the book within the source group to be moved</param>
		/// <param name="insertAtEnd">Insert moved book at the end of the target group's list</param>
		public void MoveBookPriority(int srcGroupIndex, int destGroupIndex, int srcBookIndex,
			bool insertAtEnd)
		{
			using (UpdateLock())
			{
				TranslationPriority destPriority = AllPriorities[destGroupIndex];
				BookPriority movedBook = AllPriorities[srcGroupIndex].BookPriorities[srcBookIndex];
				// The insert happens before removal. When source and destination are the same
				// group and the book goes in at the front, the old entry has moved one place on.
				destPriority.BookPriorities.Insert(
					insertAtEnd ? destPriority.BookPriorities.Count : 0, movedBook);
				// Removing a single-book group shifts the indices of every later group down by
				// one.
				if (AllPriorities[srcGroupIndex].IsSingleBookGroup)
					AllPriorities.RemoveAt(srcGroupIndex);
				else
					AllPriorities[srcGroupIndex].BookPriorities.RemoveAt(srcBookIndex + (srcGroupIndex == destGroupIndex && !insertAtEnd ? 1 : 0));
			}
		}
		
		/// <summary>
		/// Moves consecutively selected books into separate new groups either above or below the clicked one.
		/// </summary>
		/// <param name="srcGroupIndex">Index of the containing priorities group</param>
		/// <param name="firstBookIndex">Index of the first selected book</param>
		/// <param name="nbrBooks">Number of consecutively selected books</param>
		/// <param name="direction">Direction of the moved books (after containing group), positive -> up, else down</param>
		/// <returns>List of indices of the new groups after modification</returns>
		public List<int> CreateSingleBookGroups(int srcGroupIndex, int firstBookIndex, int nbrBooks,
			int direction)
		{
			// When moving up, the new groups take the source group's index and push it down;
			// otherwise they go right after it.
			int startNewGroupsIndex = direction < 0 ? srcGroupIndex : srcGroupIndex + 1;
			using (UpdateLock())
			{
				var newGroups = new List<TranslationPriority>();
				for (int i = 0; i < nbrBooks; i++)
				{
					var newGroup = new TranslationPriority();
					BookPriority movedBook =
						AllPriorities[srcGroupIndex].BookPriorities[firstBookIndex];
					// Removing at the same index each time takes the next consecutive book,
					// because later books shift down.
					AllPriorities[srcGroupIndex].BookPriorities.RemoveAt(firstBookIndex);
					newGroup.BookPriorities.Add(movedBook);
					newGroups.Add(newGroup);
				}
				AllPriorities.InsertRange(startNewGroupsIndex, newGroups);
			}

			return Enumerable.Range(startNewGroupsIndex, nbrBooks).ToList();
		}

		/// <summary>
		/// Moves consecutive single book groups into the adjacent group that is not a single book group.
		/// </summary>
		/// <param name="firstGroupIndex">Index of the first selected book in its single book groups</param>
		/// <param name="nbrGroups">Number of consecutive single book groups</param>
		/// <param name="direction">Direction of adjacent group (before selected groups), positive -> up (before), else down (after)</param>
		/// <returns>List of indices of the moved books within their new group</returns>
		public List<int> MoveSingleGroupsIntoGroup(int firstGroupIndex, int nbrGroups, int direction)
		{
			int insertBookIndex;
			using (UpdateLock())
			{
				var movedBookPriority = new List<BookPriority>();
				for (int i = 0; i < nbrGroups; i++)
				{
					// Each removal shifts the next single-book group into firstGroupIndex, so the
					// same index is read every time.
					movedBookPriority.Add(AllPriorities[firstGroupIndex].BookPriorities[0]);
					AllPriorities.RemoveAt(firstGroupIndex);
				}
				// This assumes the neighbouring group exists: moving up needs firstGroupIndex > 0,
				// and moving down needs a group left at firstGroupIndex.
				int prevGroupIndex = direction < 0 ? firstGroupIndex - 1 : firstGroupIndex;
				// Moving up appends to the end of the group before, and moving down inserts at the
				// front of the group after.
				insertBookIndex = direction < 0 ? AllPriorities[prevGroupIndex].BookPriorities.Count : 0;
				AllPriorities[prevGroupIndex].BookPriorities.InsertRange(
					insertBookIndex, movedBookPriority);
			}
			return Enumerable.Range(insertBookIndex, nbrGroups).ToList();
		}
		#endregion
	}

	/// <summary/>
	public class TranslationPrioritiesList
	{
		/// <summary/>
		public TranslationPrioritiesList()
		{
			TranslationPriorities = new List<TranslationPriority>();
			// Each new list gets a fresh unique Id; a deserialized list takes the Id from the
			// file.
			Id = Guid.NewGuid().ToString();
		}

		#region XML attributes -----------------------------------------

		/// <summary/>
		[System.Xml.Serialization.XmlAttribute]
		public string Id;

		/// <summary/>
		[System.Xml.Serialization.XmlAttribute]
		public string Version;

		/// <summary/>
		[System.Xml.Serialization.XmlAttribute]
		public string SourceId;

		/// <summary/>
		[System.Xml.Serialization.XmlAttribute]
		public string SourceVersion;

		/// <summary/>
		[System.Xml.Serialization.XmlElement("TranslationPriority")]
		public List<TranslationPriority> TranslationPriorities;

		/// <summary>
		/// A title for the list of translation priorities, labeled in each language in which it is needed.
		/// </summary>
		public SerializableStringDictionary Names = new SerializableStringDictionary();
		#endregion

		#region Public methods
		/// <summary>
		/// Determines the list of books found in TranslationPriority lists.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public BookSet BooksIncluded => new BookSet(TranslationPriorities
			.SelectMany(tp => tp.BookPriorities)
			.Select(bp => bp.BookNum));
		#endregion
	}
}
