using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NetLoc;
using PtxUtils;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A group of books (or chapters) to be worked on together.
	/// </summary>
	public class TranslationPriority
	{
		/// <summary>Id of the priority.</summary>
		[XmlAttribute]
		public string Id { get; set; } = Guid.NewGuid().ToString();

		/// <summary>The names of the priority by language code.</summary>
		public SerializableStringDictionary Names { get; set; } = new SerializableStringDictionary();

		/// <summary>Name shown for the priority (set: in the interface language).</summary>
		[XmlIgnore]
		public string DisplayName
		{
			get => ProjectProgressUtils.GetBestString(Names);
			set => Names[Localizer.Default.LanguageId] = value;
		}

		/// <summary>Books and chapters of the priority.</summary>
		[XmlElement("Book")]
		public List<BookPriority> BookPriorities { get; } = new List<BookPriority>();

		/// <summary>The numbers of the books of the priority.</summary>
		public IEnumerable<int> SelectedBookNumbers => BookPriorities.Select(bp => bp.BookNum).Distinct();

		/// <summary>True for an unnamed group holding one book (made to move a book on its own).</summary>
		public bool IsSingleBookGroup => BookPriorities.Count == 1 && Names.Count == 0;
	}
}
