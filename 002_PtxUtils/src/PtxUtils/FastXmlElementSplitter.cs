using System;
using System.Collections.Generic;
using System.Text;

namespace PtxUtils
{
	/// <summary>
	/// Splits the bytes of a UTF-8 XML document, without parsing it into nodes, into its header
	/// (everything up to and including the root's start tag), the child elements of the root, and
	/// its trailer (from the root's end tag on). Text between the child elements is left out.
	/// </summary>
	public sealed class FastXmlElementSplitter : IDisposable
	{
		private readonly byte[] data;
		private readonly int headerEnd;
		private readonly int trailerStart;
		private readonly List<SecondaryElement> elements = new List<SecondaryElement>();

		/// <summary>
		/// Splits the given document.
		/// </summary>
		public FastXmlElementSplitter(byte[] data)
		{
			this.data = data;
			int pos = 0;
			// Prolog: declaration, comments, doctype, then the root's start tag.
			while (true)
			{
				int start = IndexOf(pos, "<");
				if (start < 0)
					throw new ArgumentException("The data holds no root element.");
				int end = SkipMarkup(start, out bool isStartTag, out bool selfClosing);
				pos = end;
				if (!isStartTag)
					continue;
				headerEnd = end;
				if (selfClosing)
				{
					trailerStart = end;
					return;
				}
				break;
			}

			int depth = 1;
			int childStart = -1;
			string childName = null;
			while (true)
			{
				int start = IndexOf(pos, "<");
				if (start < 0)
					throw new ArgumentException("The root element is not closed.");
				int end = SkipMarkup(start, out bool isStartTag, out bool selfClosing);
				if (isStartTag)
				{
					if (depth == 1)
					{
						childStart = start;
						childName = Name(start + 1);
					}
					if (!selfClosing)
						depth++;
				}
				else if (data[start + 1] == '/')
				{
					depth--;
					if (depth == 0)
					{
						trailerStart = start;
						return;
					}
				}
				if (depth == 1 && childStart >= 0)
				{
					var bytes = new byte[end - childStart];
					Array.Copy(data, childStart, bytes, 0, bytes.Length);
					elements.Add(new SecondaryElement(childName, bytes));
					childStart = -1;
				}
				pos = end;
			}
		}

		/// <summary>
		/// The bytes up to and including the root's start tag.
		/// </summary>
		public byte[] GetHeader()
		{
			return Slice(0, headerEnd);
		}

		/// <summary>
		/// The bytes from the root's end tag to the end of the document (none for an empty root).
		/// </summary>
		public byte[] GetTrailer()
		{
			return Slice(trailerStart, data.Length);
		}

		/// <summary>
		/// The child elements of the root, in document order.
		/// </summary>
		public IEnumerable<SecondaryElement> GetSecondLevelElements()
		{
			return elements;
		}

		/// <summary>
		/// Nothing is held open; present so the splitter can be used in a using block.
		/// </summary>
		public void Dispose()
		{
		}

		private byte[] Slice(int start, int end)
		{
			var bytes = new byte[end - start];
			Array.Copy(data, start, bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// Skips the markup starting at start ('&lt;') and gives the position after it.
		/// </summary>
		private int SkipMarkup(int start, out bool isStartTag, out bool selfClosing)
		{
			isStartTag = false;
			selfClosing = false;
			if (At(start, "<?"))
				return End(IndexOf(start, "?>"), 2);
			if (At(start, "<!--"))
				return End(IndexOf(start, "-->"), 3);
			if (At(start, "<![CDATA["))
				return End(IndexOf(start, "]]>"), 3);
			// Tags and declarations end at the first '>' outside quotes.
			byte quote = 0;
			for (int i = start + 1; i < data.Length; i++)
			{
				byte b = data[i];
				if (quote != 0)
				{
					if (b == quote)
						quote = 0;
				}
				else if (b == '"' || b == '\'')
					quote = b;
				else if (b == '>')
				{
					isStartTag = data[start + 1] != '/' && data[start + 1] != '!';
					selfClosing = isStartTag && data[i - 1] == '/';
					return i + 1;
				}
			}
			throw new ArgumentException("Unterminated markup in the data.");
		}

		private static int End(int index, int length)
		{
			if (index < 0)
				throw new ArgumentException("Unterminated markup in the data.");
			return index + length;
		}

		private string Name(int start)
		{
			int end = start;
			while (end < data.Length && data[end] != '>' && data[end] != '/' && data[end] != ' ' &&
				data[end] != '\t' && data[end] != '\r' && data[end] != '\n')
				end++;
			return Encoding.UTF8.GetString(data, start, end - start);
		}

		private bool At(int pos, string text)
		{
			if (pos + text.Length > data.Length)
				return false;
			for (int i = 0; i < text.Length; i++)
			{
				if (data[pos + i] != text[i])
					return false;
			}
			return true;
		}

		private int IndexOf(int pos, string text)
		{
			for (int i = pos; i <= data.Length - text.Length; i++)
			{
				if (At(i, text))
					return i;
			}
			return -1;
		}
	}
}
