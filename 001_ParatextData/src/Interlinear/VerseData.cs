using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.Linguistics;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Interlinear
{
	/// <summary>
	/// Class for storing the data about a verse.
	/// </summary>
	public class VerseData
	{
		/// <summary>
		/// Gets or sets the clusters of this verse.
		/// </summary>
		[XmlElement("Cluster")]
		public List<ClusterData> Clusters = new List<ClusterData>();

		/// <summary>
		/// Gets or sets the verse punctuations.
		/// </summary>
		[XmlElement("Punctuation")]
		public List<PunctuationData> Punctuations = new List<PunctuationData>();

		/// <summary>
		/// Gets or sets the hash of the verse when last modified.
		/// </summary>
		[XmlAttribute]
		public string Hash;

		/// <summary>
		/// Compute the hash of the passed in string.
		/// </summary>
		public static string ComputeHash(string usfm)
		{
			return StringUtils.FindHash(usfm);
		}

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns></returns>
		public VerseData Clone()
		{
			// The lists are cloned element by element, so changes to the copy's clusters or
			// punctuation do not reach the original.
			return new VerseData
			{
				Clusters = Clusters.Select(c => c.Clone()).ToList(),
				Hash = Hash,
				Punctuations = Punctuations.Select(p => p.Clone()).ToList()
			};
		}

		/// <summary>
		/// Convienience method to output the hash or some human readable info.
		/// </summary>
		public override string ToString()
		{
			// A non-null hash means the verse was approved; otherwise the counts are shown
			// instead.
			return Hash ?? "Not approved, Cluster #: " + Clusters.Count + ", Punctuation #: " + Punctuations.Count;
		}
	}

	/// <summary>
	/// Class for storing the data about a cluster in a verse
	/// </summary>
	public class ClusterData
	{
		/// <summary>
		/// Gets or sets the range of this cluster within the VerseText.
		/// </summary>
		[XmlElement("Range")]
		public StringRange TextRange;

		/// <summary>
		/// Gets or sets the lexemes in this cluster.
		/// </summary>
		[XmlElement("Lexeme")]
		public List<LexemeData> Lexemes;

		/// <summary>
		/// A flag indicating that text that does not correspond to a lexeme
		/// has been excluded from the cluster.
		/// </summary>
		[DefaultValue(false)]
		public bool Excluded;

		/// <summary>
		/// Compares the lexeme cluster with this object. Md3 version lexid and gloss id may not match but the lexeme ids we have stored
		/// on disk should match to determine if the cluster has changed.
		/// </summary>
		/// <param name="cluster">Cluster to compare with.</param>
		/// <returns>Whether the passed in cluster matches this data one.</returns>
		public bool Matches(LexemeCluster cluster)
		{
			// Only the range and the lexeme IDs in order are compared; sense IDs and the Excluded
			// flag are ignored.
			if (!cluster.TextRange.Equals(TextRange))
			{
				return false;
			}
			if (Lexemes.Count != cluster.Morphology.Count())
			{
				return false;
			}
			for (int i = 0; i < Lexemes.Count; i++)
			{
				if (Lexemes[i].LexemeId != cluster.Morphology[i].Id)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Convienience method to output the id of the cluster.
		/// </summary>
		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Gets the lexemesId.
		/// </summary>
		/// <value>The lexemesId.</value>
		public string LexemesId => string.Join("/", Lexemes.Select(lexeme => lexeme.LexemeId));

		/// <summary>
		/// Gets the id.
		/// </summary>
		/// <value>The id.</value>
		public string Id => $"{string.Join("/", Lexemes.Select(lexeme => lexeme.LexemeId))}/{TextRange.Index}-{TextRange.Length}";

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns></returns>
		public ClusterData Clone()
		{
			return new ClusterData
			{
				TextRange = TextRange,
				Lexemes = Lexemes.Select(l => l.Clone()).ToList(),
				Excluded = Excluded,
			};
		}
	}

	/// <summary>
	/// Class for storing the data about a lexeme in a cluster
	/// </summary>
	public class LexemeData
	{
		/// <summary>
		/// Gets or sets the lexemeId that this lexeme matches.
		/// </summary>
		[XmlAttribute("Id")]
		public string LexemeId;

		/// <summary>
		/// Gets or sets the senseId that was chosen for this lexeme.
		/// </summary>
		[XmlAttribute("GlossId")]
		public string SenseId;

		/// <summary>
		/// Convienience method to output the LexemeId/SenseId pair of this object.
		/// </summary>
		public override string ToString()
		{
			return LexemeId + "/" + SenseId;
		}

		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns></returns>
		public LexemeData Clone()
		{
			return new LexemeData
			{
				LexemeId = LexemeId,
				SenseId = SenseId,
			};
		}
	}

	/// <summary>
	/// Class for storing the data about a punctuation in a verse
	/// </summary>
	public class PunctuationData
	{
		/// <summary>
		/// Gets or sets the range of this punctuation within the VerseText.
		/// </summary>
		[XmlElement("Range")]
		public StringRange TextRange;

		/// <summary>
		/// Gets or sets the content before the punctuation.
		/// </summary>
		[XmlElement("BeforeText")]
		public string BeforeText;

		/// <summary>
		/// Gets or sets the content after the punctuation.
		/// </summary>
		[XmlElement("AfterText")]
		public string AfterText;

		#region Public methods
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		/// <returns></returns>
		public PunctuationData Clone()
		{
			return new PunctuationData
			{
				TextRange = TextRange,
				BeforeText = BeforeText,
				AfterText = AfterText
			};
		}
		#endregion
	}
}
