// Stand-in for the SIL.Scripture library (BookSet), written from what the callers in 001/002 use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SIL.Scripture
{
	/// <summary>
	/// A set of books, by book number (1 to <see cref="Canon.LastBook"/>). Its text form
	/// (<see cref="Books"/>) is one '0' or '1' per book, in book number order.
	/// </summary>
	public class BookSet
	{
		private bool[] selected = new bool[Canon.LastBook + 1];

		/// <summary>
		/// Creates an empty set.
		/// </summary>
		public BookSet()
		{
		}

		/// <summary>
		/// Creates a set of all the books, or an empty set.
		/// </summary>
		public BookSet(bool allBooks)
		{
			if (allBooks)
			{
				for (int bookNum = 1; bookNum <= Canon.LastBook; bookNum++)
					selected[bookNum] = true;
			}
		}

		/// <summary>
		/// Creates a set of one book.
		/// </summary>
		public BookSet(int bookNum)
		{
			Add(bookNum);
		}

		/// <summary>
		/// Creates a copy of another set.
		/// </summary>
		public BookSet(BookSet other)
		{
			selected = (bool[])other.selected.Clone();
		}

		/// <summary>
		/// Creates a set of the given books.
		/// </summary>
		public BookSet(IEnumerable<int> bookNums)
		{
			foreach (int bookNum in bookNums)
				Add(bookNum);
		}

		/// <summary>
		/// Creates a set from its text form (see <see cref="Books"/>).
		/// </summary>
		public BookSet(string books)
		{
			Books = books;
		}

		/// <summary>
		/// Gets or sets the set as text: one '0' or '1' per book, in book number order. Set also
		/// accepts book ids, separated by spaces or commas or run together ("MATMRK").
		/// </summary>
		public string Books
		{
			get
			{
				var sb = new StringBuilder(Canon.LastBook);
				for (int bookNum = 1; bookNum <= Canon.LastBook; bookNum++)
					sb.Append(selected[bookNum] ? '1' : '0');
				return sb.ToString();
			}
			set
			{
				selected = new bool[Canon.LastBook + 1];
				if (string.IsNullOrWhiteSpace(value))
					return;
				if (value.All(c => c == '0' || c == '1'))
				{
					for (int i = 0; i < value.Length && i < Canon.LastBook; i++)
						selected[i + 1] = value[i] == '1';
					return;
				}
				foreach (string part in value.Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				{
					for (int i = 0; i + 3 <= part.Length; i += 3)
					{
						int bookNum = Canon.BookIdToNumber(part.Substring(i, 3));
						if (bookNum > 0)
							selected[bookNum] = true;
					}
				}
			}
		}

		/// <summary>
		/// Gets the numbers of the books in the set, in order.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<int> SelectedBookNumbers => Enumerable.Range(1, Canon.LastBook).Where(IsSelected).ToList();

		/// <summary>
		/// Gets the ids of the books in the set, in book number order.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<string> SelectedBookIds => SelectedBookNumbers.Select(Canon.BookNumberToId).ToList();

		/// <summary>
		/// Gets the number of books in the set.
		/// </summary>
		[XmlIgnore]
		public int Count => selected.Count(s => s);

		/// <summary>
		/// Gets whether a book is in the set.
		/// </summary>
		public bool IsSelected(int bookNum)
		{
			return bookNum >= 1 && bookNum <= Canon.LastBook && selected[bookNum];
		}

		/// <summary>
		/// Adds a book to the set.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The number is not a book.</exception>
		public void Add(int bookNum)
		{
			if (bookNum < 1 || bookNum > Canon.LastBook)
				throw new ArgumentOutOfRangeException(nameof(bookNum), bookNum, "Not a book number.");
			selected[bookNum] = true;
		}

		/// <summary>
		/// Removes a book from the set (nothing happens when it is not in it).
		/// </summary>
		public void Remove(int bookNum)
		{
			if (bookNum >= 1 && bookNum <= Canon.LastBook)
				selected[bookNum] = false;
		}

		/// <summary>
		/// Gets a new set of the books that are in both this set and the other.
		/// </summary>
		public BookSet Intersect(BookSet other)
		{
			return new BookSet(SelectedBookNumbers.Where(other.IsSelected));
		}

		/// <summary>
		/// Gets whether the other object is a set of the same books.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is BookSet other && selected.SequenceEqual(other.selected);
		}

		/// <summary>
		/// Gets a hash code of the books in the set.
		/// </summary>
		public override int GetHashCode()
		{
			return Books.GetHashCode();
		}

		/// <summary>
		/// Gets the text form (see <see cref="Books"/>).
		/// </summary>
		public override string ToString()
		{
			return Books;
		}

		/// <summary>
		/// Gets the number of the first book in the set (0 when the set is empty).
		/// </summary>
		[XmlIgnore]
		public int FirstSelectedBookNum => SelectedBookNumbers.FirstOrDefault();
	}
}
