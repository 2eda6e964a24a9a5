using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Paratext.Data.ProjectSettingsAccess;

namespace Paratext.Data
{
	/// <summary>
	/// The names a project gives its books, read from its BookNames.xml
	/// (&lt;BookNames&gt;&lt;book code="GEN" abbr="Gen" short="Genesis" long="..."/&gt;...).
	/// </summary>
	public class BookNames
	{
		private const string fileName = "BookNames.xml";
		private static readonly XmlSerializer bookSerializer = new XmlSerializer(typeof(BookNameInfo), new XmlRootAttribute("book"));
		private readonly List<BookNameInfo> books;

		/// <summary>
		/// The book names of the project; none when it has no BookNames.xml.
		/// </summary>
		public BookNames(ScrText scrText)
		{
			books = scrText.FileManager.Exists(fileName)
				? XElement.Parse(scrText.FileManager.ReadAllText(fileName)).Elements("book")
					.Select(b => (BookNameInfo)bookSerializer.Deserialize(b.CreateReader())).ToList()
				: new List<BookNameInfo>();
		}

		/// <summary>
		/// The names of the given kind of every book listed ("" for a book without one).
		/// </summary>
		public IEnumerable<string> GetBookNames(BookNameSource source)
		{
			return books.Select(b => b.GetNameForSource(source) ?? "");
		}

		/// <summary>
		/// The number of the book that has this name of the given kind; 0 when none has.
		/// </summary>
		public int GetBookNumFromName(string name, bool caseSensitive, BookNameSource source)
		{
			var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			var book = books.FirstOrDefault(b => string.Equals(b.GetNameForSource(source), name, comparison));
			return book == null ? 0 : book.BookNum;
		}
	}
}
