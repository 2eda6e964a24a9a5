namespace Paratext.Data.TextBoundaries
{
	/// <summary>
	/// One word of a hyphenation list: the word (lowercase, without hyphens), its hyphenation
	/// with "=" as soft hyphen, and whether the hyphenation is only a guess (not approved by a user).
	/// </summary>
	public class HyphenationDataEntry
	{
		/// <summary>
		/// Creates an entry.
		/// </summary>
		public HyphenationDataEntry(string word, string hyphenation, bool guess)
		{
			Word = word;
			Hyphenation = hyphenation;
			Guess = guess;
		}

		/// <summary>
		/// The word without hyphens.
		/// </summary>
		public string Word { get; }

		/// <summary>
		/// The word with "=" at each place it may be broken.
		/// </summary>
		public string Hyphenation { get; }

		/// <summary>
		/// True when the hyphenation is a guess; false when a user approved it.
		/// </summary>
		public bool Guess { get; }

		/// <summary>
		/// True when both have the same word, hyphenation and guess flag (a merge sees an
		/// unchanged entry as equal to its parent's).
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is HyphenationDataEntry other && Word == other.Word && Hyphenation == other.Hyphenation && Guess == other.Guess;
		}

		/// <summary>Hash of the word.</summary>
		public override int GetHashCode()
		{
			return Word.GetHashCode();
		}
	}
}
