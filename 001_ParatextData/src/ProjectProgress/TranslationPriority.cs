using System.Collections.Generic;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A group of books (or chapters) to be worked on together.
	/// </summary>
	public class TranslationPriority
	{
		/// <summary>Id of the priority.</summary>
		public string Id { get; set; }

		/// <summary>Name shown for the priority.</summary>
		public string DisplayName { get; set; }

		/// <summary>Books and chapters of the priority.</summary>
		public List<BookPriority> BookPriorities { get; } = new List<BookPriority>();
	}
}
