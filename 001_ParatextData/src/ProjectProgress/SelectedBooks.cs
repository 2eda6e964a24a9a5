using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Store a reference to a set of books or a TranslationPriority.
	/// </summary>
	public sealed class SelectedBooks
	{
		/// <summary>
		/// The selected books when this set is not based on translation priorities.
		/// </summary>
		private readonly BookSet selectedBooks;

		/// <summary>
		/// The description for this SelectedBooks. May be null, in which case the default description will be used instead.
		/// </summary>
		private readonly string description;

		/// <summary>
		/// Create a set from a single book number.
		/// </summary>
		public SelectedBooks(int bookNum)
			: this(new BookSet(bookNum), PassageType.UnsavedCustomSelection)
		{
		}

		/// <summary>
		/// Constructor for interfaces that need to store a SelectedBooks and are unsure whether
		/// it will use translation priority, or which stores some other wrapper of a BookSet,
		/// like Passageset.SelectedBooksRestriction.
		/// </summary>
		public SelectedBooks(BookSet selectedBooks, PassageType passageType, string description = null)
		{
			// A null book set is accepted only for CurrentBook, whose books come from the current
			// reference at view time rather than from this field.
			if (selectedBooks == null && passageType != PassageType.CurrentBook)
				throw new ArgumentNullException(nameof(selectedBooks), $"Passage type: {passageType}");
			this.description = description;
			PassageType = passageType;
			this.selectedBooks = selectedBooks;
		}

		/// <summary>
		/// Create a set containing a single Translation Priority.
		/// </summary>
		public SelectedBooks(TranslationPriority priority, PassageType passageType) :
			this(new List<TranslationPriority> { priority }, passageType)
		{
		}

		/// <summary>
		/// Create a set from one or more translation priorities.
		/// </summary>
		public SelectedBooks(List<TranslationPriority> priorities, PassageType passageType, string description = null)
		{
			// The book set stays null here, so every member branches on UsesTranslationPriority
			// before reading it.
			PassageType = passageType;
			PriorityList = priorities;
			this.description = description;
		}

		/// <summary>
		/// Gets the passage type.
		/// </summary>
		public PassageType PassageType { get; }

		/// <summary>
		/// Gets a value indicating whether this set's restriction is based on a translation priority.
		/// </summary>
		public bool UsesTranslationPriority => PriorityList != null;

		/// <summary>
		/// Gets the selected book numbers.
		/// </summary>
		public IEnumerable<int> SelectedBookNumbers
		{
			get
			{
				// With priorities, a book listed by several priorities appears once; order follows
				// the first priority that names it.
				if (!UsesTranslationPriority)
					return selectedBooks.SelectedBookNumbers;

				// Interim solution: use all books containing one of the selected priorities
				return PriorityList.SelectMany(tp => tp.SelectedBookNumbers).Distinct();
			}
		}

		/// <summary>
		/// Gets the first selected book number.
		/// </summary>
		public int FirstSelectedBookNum => SelectedBookNumbers.First();

		/// <summary>
		/// Gets the list of Translation Priorities being used to select passages.
		/// </summary>
		public List<TranslationPriority> PriorityList { get; }

		/// <summary>
		/// Gets the set of books that should actually be viewed.
		/// </summary>
		public BookSet GetViewedBooks(VerseRef currentRef = default(VerseRef))
		{
			// Priority sets ignore currentRef and PassageType; the books always come from the
			// priorities.
			if (UsesTranslationPriority)
				return new BookSet(SelectedBookNumbers); // Since this will be computed from selected book numbers

			// A default reference means no current book is known, so the stored set (possibly
			// null) is returned instead.
			if (PassageType == PassageType.CurrentBook && !currentRef.IsDefault)
				return new BookSet(currentRef.BookNum);

			return selectedBooks;
		}

		/// <summary>
		/// Gets the selected books using the specified currentRef for translators with multiple book assignments.
		/// </summary>
		public SelectedBooks GetSelectedBooks(VerseRef currentRef)
		{
			if (PassageType != PassageType.CurrentBook)
				return this;
			// The result keeps PassageType CurrentBook, so calling this again on it resolves once
			// more from a new reference.
			return new SelectedBooks(new BookSet(currentRef.BookNum), PassageType.CurrentBook);
		}

		/// <summary>
		/// Compare equality
		/// </summary>
		public override bool Equals(object obj)
		{
			// A book-set instance never equals a priority-based one, even if both cover the same
			// books.
			if (!(obj is SelectedBooks otherSb) || otherSb.UsesTranslationPriority != UsesTranslationPriority)
				return false;

			if (!UsesTranslationPriority)
				return Equals(selectedBooks, otherSb.selectedBooks);

			if (otherSb.PriorityList.Count != PriorityList.Count)
				return false;

			// Priorities are compared by Id and in order, so the same priorities listed in a
			// different order are unequal.
			for (var i = 0; i < PriorityList.Count; i++)
			{
				if (otherSb.PriorityList[i].Id != PriorityList[i].Id)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Get hash code
		/// </summary>
		public override int GetHashCode()
		{
			// Only the first priority is hashed; this stays consistent with Equals, since equal
			// lists share their first Id.
			return UsesTranslationPriority ?
				PriorityList.First().Id.GetHashCode() :
				selectedBooks?.GetHashCode() ?? 0;
		}

		/// <summary>
		/// ToString for displaying in combo boxes, etc.
		/// </summary>
		public override string ToString()
		{
			if (description != null)
				return description;

			switch (PassageType)
			{
				// These fixed labels take precedence over the contents, so two AllBooks sets
				// always show the same text.
				case PassageType.AllBooks: return Localizer.Str("SelectedBooks_1", "All Books");
				case PassageType.CurrentBook: return Localizer.Str("SelectedBooks_2", "Current Book");
				case PassageType.CurrentPriority: return Localizer.Str("SelectedBooks_3", "Current Priority");
			}

			// Only the first priority or first book is named, e.g. a set of books 40 and 41 shows
			// only the id for 40.
			return (UsesTranslationPriority ?
				PriorityList[0].DisplayName :
				Canon.BookNumberToId(selectedBooks.FirstSelectedBookNum));
		}

		/// <summary>
		/// If this SelectedBooks is based on one or more Translation Priorities, determines the range of
		/// chapters in each book to use.
		/// </summary>
		/// <param name="versification">The versification needed
		/// to determine the last chapter in a book.</param>
		public Dictionary<int, List<int>> GetChaptersForBook(ScrVers versification)
		{
			// Null, not an empty map, signals a plain book set; callers must check for it.
			if (!UsesTranslationPriority)
				return null;
			var result = new Dictionary<int, List<int>>();
			foreach (var priority in PriorityList)
			{
				foreach (var bookPriority in priority.BookPriorities)
				{
					if (result.TryGetValue(bookPriority.BookNum, out var existingList))
					{
						// A book already seen takes the union of chapter lists.
						result[bookPriority.BookNum] = existingList
							.Union(bookPriority.GetChapterList(versification.GetLastChapter(bookPriority.BookNum)))
							.ToList();
					}
					else
					{
						result.Add(bookPriority.BookNum,
							bookPriority.GetChapterList(versification.GetLastChapter(bookPriority.BookNum)));
					}
				}
			}

			return result;
		}
	}
}
