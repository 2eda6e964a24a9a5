namespace Paratext.Data
{
	/// <summary>
	/// The kind of an element open on the USFM parser's stack.
	/// </summary>
	public enum UsfmElementTypes
	{
		/// <summary>The book (\id) line.</summary>
		Book,
		/// <summary>A paragraph.</summary>
		Para,
		/// <summary>A character style.</summary>
		Char,
		/// <summary>A table.</summary>
		Table,
		/// <summary>A table row.</summary>
		Row,
		/// <summary>A table cell.</summary>
		Cell,
		/// <summary>A note.</summary>
		Note,
		/// <summary>A sidebar (\esb ... \esbe).</summary>
		Sidebar
	}
}
