// Stand-in for the UnicodeHelper library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnicodeHelper
{
	/// <summary>
	/// An immutable string indexed by code point rather than by UTF-16 character, so a character
	/// outside the Basic Multilingual Plane counts as one. Two UStrings are equal when their code
	/// points are equal (no normalization is applied unless asked for).
	/// </summary>
	public sealed class UString : IEnumerable<UCodepoint>, IEquatable<UString>
	{
		private readonly string text;
		private readonly UCodepoint[] codepoints;
		/// <summary>UTF-16 index where each code point starts, plus the string's length at the end.</summary>
		private readonly int[] charOffsets;

		/// <summary>
		/// Creates the UString holding the code points of the given string.
		/// </summary>
		public UString(string text)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));
			this.text = text;
			var points = new List<UCodepoint>(text.Length);
			var offsets = new List<int>(text.Length + 1);
			for (int i = 0; i < text.Length; i++)
			{
				offsets.Add(i);
				if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
				{
					points.Add(new UCodepoint(char.ConvertToUtf32(text[i], text[i + 1])));
					i++;
				}
				else
					points.Add(text[i]);
			}
			offsets.Add(text.Length);
			codepoints = points.ToArray();
			charOffsets = offsets.ToArray();
		}

		/// <summary>
		/// Creates the UString holding the given code points.
		/// </summary>
		public UString(IEnumerable<UCodepoint> points) : this(string.Concat(points.Select(c => c.ToString())))
		{
		}

		/// <summary>
		/// The number of code points.
		/// </summary>
		public int Length => codepoints.Length;

		/// <summary>
		/// The code point at the given code point index.
		/// </summary>
		public UCodepoint this[int index] => codepoints[index];

		/// <summary>
		/// The same text in Unicode normalization form C (composed).
		/// </summary>
		public UString Normalize()
		{
			return new UString(text.Normalize(NormalizationForm.FormC));
		}

		/// <summary>
		/// The code points from startIndex to the end, as a string.
		/// </summary>
		public string ToString(int startIndex)
		{
			return ToString(startIndex, Length - startIndex);
		}

		/// <summary>
		/// count code points starting at startIndex, as a string.
		/// </summary>
		public string ToString(int startIndex, int count)
		{
			if (startIndex < 0 || count < 0 || startIndex + count > Length)
				throw new ArgumentOutOfRangeException(nameof(startIndex));
			int start = charOffsets[startIndex];
			return text.Substring(start, charOffsets[startIndex + count] - start);
		}

		/// <summary>
		/// The text as a string.
		/// </summary>
		public override string ToString()
		{
			return text;
		}

		public IEnumerator<UCodepoint> GetEnumerator()
		{
			return ((IEnumerable<UCodepoint>)codepoints).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Equals(UString other)
		{
			return other != null && string.Equals(text, other.text, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as UString);
		}

		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(text);
		}
	}
}
