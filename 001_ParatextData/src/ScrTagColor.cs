namespace Paratext.Data
{
	/// <summary>
	/// The color of a stylesheet marker. A stylesheet gives it (\Color) as a number with red in the
	/// lowest byte, then green, then blue (255 is red).
	/// </summary>
	public readonly struct ScrTagColor
	{
		private readonly int value;

		/// <summary>Creates the color from the stylesheet's number.</summary>
		public ScrTagColor(int value)
		{
			this.value = value;
		}

		/// <summary>The color as a 32-bit number #AARRGGBB, opaque.</summary>
		public int ARGB => unchecked((int)0xFF000000) | (value & 0xFF) << 16 | (value & 0xFF00) | (value >> 16 & 0xFF);
	}
}
