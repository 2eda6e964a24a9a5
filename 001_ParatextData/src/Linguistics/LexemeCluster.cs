using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Paratext.LexicalContracts;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
	/// ----------------------------------------------------------------------------
	/// <summary>
	/// Models a range of text that represents a cluster of one or more derived lexemes.
	/// </summary>
	/// ----------------------------------------------------------------------------
	public class LexemeCluster
	{
		/// <summary>
		/// A cluster's identity is its morphology plus its text range; only the range can change
		/// after construction.
		/// </summary>
		private readonly WordAnalysis morphology;
		private StringRange textRange;

		/// ------------------------------------------------------------------------------------
		public LexemeCluster(WordAnalysis morphology, StringRange textRange, bool isGuess)
		{
			this.morphology = morphology;
			this.textRange = textRange;
			IsGuess = isGuess;
		}
		/// ------------------------------------------------------------------------------------
		public WordAnalysis Morphology
		{
			get { return morphology; }
		}

		/// ------------------------------------------------------------------------------------
		public StringRange TextRange
		{
			get { return textRange; }
			set { textRange = value; }
		}

		/// ------------------------------------------------------------------------------------
		public bool IsGuess { get; set; }

		/// ------------------------------------------------------------------------------------
		public override bool Equals(object obj)
		{
			// Two clusters are equal only when both the analysis and the range match, so the same
			// lexemes at a different position stay distinct.
			if (!(obj is LexemeCluster otherCluster) || !morphology.Equals(otherCluster.morphology))
				return false;
			return textRange.Equals(otherCluster.textRange);
		}

		/// ------------------------------------------------------------------------------------
		public override int GetHashCode()
		{
			// Hashing on the range alone stays consistent with Equals, since equal clusters always
			// share a range; clusters over one range with different analyses just share a bucket.
			return textRange.GetHashCode();
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			StringBuilder bldr = new StringBuilder();
			// For a range at index 12 of length 5 this starts "LexClust 12,5 =>", followed by each
			// lexeme.
			bldr.AppendFormat("LexClust {0},{1} =>", textRange.Index, textRange.Length);
			foreach (Lexeme glex in morphology)
				bldr.AppendFormat(" {0}", glex);
			return bldr.ToString();
		}


		/// <summary>
		/// The lexeme ID for this vernacular word, or an empty string if it has no lexemes
		/// </summary>
		public string LexemesId { get { return String.Join("/", morphology.Select(lexeme => lexeme.Id)); } }


		/// <summary>
		/// Gets the ID that identifies this lexeme cluster in the occurrence index
		/// </summary>
		public string Id => $"{String.Join("/", Morphology.Select(lexeme => lexeme.Id))}"
			+ $"/{TextRange.Index}-{TextRange.Length}";


		/// <summary>
		/// Derived from the morphology on every read, so it is not serialized.
		/// </summary>
		[XmlIgnore]
		public LexemeClusterType Type
		{
			// Order matters: any stem or affix makes it a word parse even when there is only one
			// lexeme, so those checks come before the single-lexeme ones.
			get
			{
				// Is there a morpheme-level lexeme in there somewhere?
				if (morphology.Any(l => l.Type == LexemeType.Stem || l.Type == LexemeType.Suffix || l.Type == LexemeType.Prefix))
					return LexemeClusterType.WordParse;
				// Is there only one lexeme?
				if (morphology.Count() == 1 && morphology.First().Type == LexemeType.Word)
					return LexemeClusterType.Word;
				// A single lexeme of any other type, or several words or phrases without affixes,
				// falls through to Other.
				if (morphology.Count() == 1 && morphology.First().Type == LexemeType.Phrase)
					return LexemeClusterType.Phrase;
				return LexemeClusterType.Other;
			}
		}
	}
}
