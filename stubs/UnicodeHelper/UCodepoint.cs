// Stand-in for the UnicodeHelper library (not available here): only the members this project calls, written from its callers.
using System;
using System.Globalization;

namespace UnicodeHelper
{
	/// <summary>
	/// One Unicode code point (a lone surrogate in the source text is kept as its own code point).
	/// </summary>
	public readonly struct UCodepoint : IEquatable<UCodepoint>
	{
		/// <summary>
		/// Creates the code point with the given number.
		/// </summary>
		internal UCodepoint(int value)
		{
			if (value < 0 || value > 0x10FFFF)
				throw new ArgumentOutOfRangeException(nameof(value));
			Value = value;
		}

		/// <summary>
		/// The code point's number (0 to 0x10FFFF).
		/// </summary>
		public int Value { get; }

		/// <summary>
		/// A UTF-16 character as a code point, so callers can pass a char where a code point is expected.
		/// </summary>
		public static implicit operator UCodepoint(char c)
		{
			return new UCodepoint(c);
		}

		/// <summary>
		/// True for a decimal digit in any script (Unicode category Nd).
		/// </summary>
		public static bool IsDigit(UCodepoint c)
		{
			return CharUnicodeInfo.GetUnicodeCategory(c.Value) == UnicodeCategory.DecimalDigitNumber;
		}

		/// <summary>
		/// The code point as a string of one or two UTF-16 characters.
		/// </summary>
		public override string ToString()
		{
			return Value <= 0xFFFF ? ((char)Value).ToString() : char.ConvertFromUtf32(Value);
		}

		public bool Equals(UCodepoint other)
		{
			return Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is UCodepoint other && Equals(other);
		}

		public override int GetHashCode()
		{
			return Value;
		}
	}
}
