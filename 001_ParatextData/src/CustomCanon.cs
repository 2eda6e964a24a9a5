using System.Linq;
using System.Xml.Serialization;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A canon of the project's own: a named set of books, one of which may be the default.
	/// </summary>
	public class CustomCanon
	{
		/// <summary>The canon's name.</summary>
		[XmlAttribute] public string Name;

		/// <summary>True for the project's default canon.</summary>
		[XmlAttribute] public bool Default;

		/// <summary>The books of the canon.</summary>
		[XmlIgnore] public BookSet BookSet = new BookSet();

		/// <summary>The book ids of the canon separated by spaces, as stored.</summary>
		[XmlElement("Books")]
		public string Books
		{
			get { return string.Join(" ", BookSet.SelectedBookNumbers.Select(Canon.BookNumberToId)); }
			set { BookSet = new BookSet((value ?? "").Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(id => Canon.BookIdToNumber(id))); }
		}
	}
}
