namespace Paratext.Data
{
	/// <summary>
	/// Receives what a <see cref="UsfmParser"/> finds in USFM. Every method does nothing here; a
	/// sink overrides the ones it needs. Each gets the parser's state first.
	/// </summary>
	public abstract class UsfmParserSink
	{
		/// <summary>A book (\id) starts; code is the book code.</summary>
		public virtual void StartBook(UsfmParserState state, string marker, string code)
		{
		}

		/// <summary>The book line ends.</summary>
		public virtual void EndBook(UsfmParserState state, string marker)
		{
		}

		/// <summary>A chapter number, with its alternate (\ca) and published (\cp) numbers or null.</summary>
		public virtual void Chapter(UsfmParserState state, string number, string marker, string altNumber, string pubNumber)
		{
		}

		/// <summary>A verse number, with its alternate (\va) and published (\vp) numbers or null.</summary>
		public virtual void Verse(UsfmParserState state, string number, string marker, string altNumber, string pubNumber)
		{
		}

		/// <summary>A paragraph starts (unknown: the stylesheet does not hold its marker).</summary>
		public virtual void StartPara(UsfmParserState state, string marker, bool unknown, NamedAttribute[] attributes)
		{
		}

		/// <summary>A paragraph ends.</summary>
		public virtual void EndPara(UsfmParserState state, string marker)
		{
		}

		/// <summary>A character style starts (the marker without its "+"; closed: its end marker follows).</summary>
		public virtual void StartChar(UsfmParserState state, string markerWithoutPlus, bool closed, bool unknown,
			NamedAttribute[] attributes)
		{
		}

		/// <summary>A character style ends.</summary>
		public virtual void EndChar(UsfmParserState state, string marker, NamedAttribute[] attributes)
		{
		}

		/// <summary>A note starts, with its caller and category (\cat) or null.</summary>
		public virtual void StartNote(UsfmParserState state, string marker, string caller, string category, bool closed)
		{
		}

		/// <summary>A note ends.</summary>
		public virtual void EndNote(UsfmParserState state, string marker)
		{
		}

		/// <summary>A table starts.</summary>
		public virtual void StartTable(UsfmParserState state)
		{
		}

		/// <summary>A table ends.</summary>
		public virtual void EndTable(UsfmParserState state)
		{
		}

		/// <summary>A table row starts.</summary>
		public virtual void StartRow(UsfmParserState state, string marker)
		{
		}

		/// <summary>A table row ends.</summary>
		public virtual void EndRow(UsfmParserState state, string marker)
		{
		}

		/// <summary>A table cell starts (align: start, center or end; colspan 0 for one column).</summary>
		public virtual void StartCell(UsfmParserState state, string marker, string align, int colspan)
		{
		}

		/// <summary>A table cell ends.</summary>
		public virtual void EndCell(UsfmParserState state, string marker)
		{
		}

		/// <summary>Text.</summary>
		public virtual void Text(UsfmParserState state, string text)
		{
		}

		/// <summary>An end marker that closes nothing open.</summary>
		public virtual void Unmatched(UsfmParserState state, string marker)
		{
		}

		/// <summary>A reference with its display text and target.</summary>
		public virtual void Ref(UsfmParserState state, string marker, string display, string target)
		{
		}

		/// <summary>A sidebar starts, with its category or null.</summary>
		public virtual void StartSidebar(UsfmParserState state, string marker, string category, bool closed)
		{
		}

		/// <summary>A sidebar ends.</summary>
		public virtual void EndSidebar(UsfmParserState state, string marker)
		{
		}

		/// <summary>An optional line break ("//" in the text).</summary>
		public virtual void OptBreak(UsfmParserState state)
		{
		}

		/// <summary>A milestone (start or end) with its attributes.</summary>
		public virtual void Milestone(UsfmParserState state, string marker, bool startMilestone, NamedAttribute[] attributes)
		{
		}
	}
}
