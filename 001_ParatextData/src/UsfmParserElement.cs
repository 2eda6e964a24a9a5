namespace Paratext.Data
{
	/// <summary>
	/// An element open on the USFM parser's stack: a book line, paragraph, character style, note,
	/// table, row, cell or sidebar.
	/// </summary>
	public sealed class UsfmParserElement
	{
		internal UsfmParserElement(UsfmElementTypes type, string marker, ScrTag tag, NamedAttribute[] attributes = null)
		{
			Type = type;
			Marker = marker;
			Tag = tag;
			Attributes = attributes;
		}

		/// <summary>The kind of element.</summary>
		public UsfmElementTypes Type { get; }

		/// <summary>The marker that opened the element (without "+").</summary>
		public string Marker { get; }

		internal ScrTag Tag { get; }

		internal NamedAttribute[] Attributes { get; }

		/// <summary>True when the element's start was not told to the sink, so its end is not either.</summary>
		internal bool Quiet { get; set; }

		/// <summary>
		/// The kind and marker.
		/// </summary>
		public override string ToString()
		{
			return Type + " " + Marker;
		}
	}
}
