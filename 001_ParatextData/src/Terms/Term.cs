using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// A biblical term of a terms list (the "Term" element of the list file): its id (the lemma,
	/// with a sense number where the lemma has several senses), language, gloss, categories,
	/// semantic domains and the verses where it occurs.
	/// </summary>
	[XmlRoot("Term")]
	public sealed class Term : IComparable<Term>
	{
		private string id;
		private List<Verse> references = new List<Verse>();
		private ScrVers versification = ScrVers.Original;

		/// <summary>
		/// Gets or sets the id of the term; it is stored Unicode-normalized as the list looks ids
		/// up.
		/// </summary>
		[XmlAttribute("Id")]
		public string Id
		{
			get { return id; }
			set { id = value?.NormalizeIdIfNeeded(); }
		}

		/// <summary>
		/// Gets the lemma of the term: its id, sense number included.
		/// </summary>
		[XmlIgnore]
		public string Lemma => Id;

		/// <summary>
		/// Gets or sets the ids of the categories of the term ("PN" for names).
		/// </summary>
		[XmlElement("Category")]
		public List<string> CategoryIds { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the semantic domains of the term (an entry may hold several, comma-separated).
		/// </summary>
		[XmlElement("Domain")]
		public List<string> SemanticDomains { get; set; } = new List<string>();

		/// <summary>
		/// Gets or sets the language of the lemma (e.g. Greek, Hebrew).
		/// </summary>
		[XmlElement("Language")]
		public string Language { get; set; }

		/// <summary>
		/// Gets or sets the gloss of the term in the list's own language.
		/// </summary>
		[XmlElement("Gloss")]
		public string Gloss { get; set; }

		/// <summary>
		/// Gets the gloss in the user's interface language, or <see cref="Gloss"/> when no
		/// localization gives one.
		/// </summary>
		[XmlIgnore]
		public string LocalGloss
		{
			get
			{
				string gloss = TermLocalizations.Localizations.GetTermLocalization(Id).Gloss;
				return string.IsNullOrEmpty(gloss) ? Gloss : gloss;
			}
		}

		/// <summary>
		/// Gets or sets the verses where the term occurs.
		/// </summary>
		[XmlArray("References")]
		[XmlArrayItem("Verse")]
		public List<Verse> References
		{
			get { return references; }
			set
			{
				references = value ?? new List<Verse>();
				foreach (Verse verse in references)
					verse.Versification = versification;
			}
		}

		/// <summary>
		/// Gets or sets the position of the term in its list.
		/// </summary>
		[XmlIgnore]
		public int Index { get; set; }

		/// <summary>
		/// Sets the versification of the term's references.
		/// </summary>
		[XmlIgnore]
		public ScrVers Versification
		{
			set
			{
				versification = value;
				foreach (Verse verse in references)
					verse.Versification = value;
			}
		}

		/// <summary>
		/// Gets the references of the term as verse references.
		/// </summary>
		public IEnumerable<VerseRef> VerseRefs()
		{
			return references.Select(v => v.VerseRef);
		}

		/// <summary>
		/// Sorts the references in verse order.
		/// </summary>
		public void SortReferences()
		{
			references.Sort();
		}

		/// <summary>
		/// Makes a copy of the term; with <paramref name="includeReferences"/> false the copy has
		/// no references.
		/// </summary>
		public Term Clone(bool includeReferences)
		{
			return new Term
			{
				id = id,
				CategoryIds = new List<string>(CategoryIds),
				SemanticDomains = new List<string>(SemanticDomains),
				Language = Language,
				Gloss = Gloss,
				Index = Index,
				versification = versification,
				references = includeReferences ? references.Select(v => v.Clone()).ToList() : new List<Verse>()
			};
		}

		/// <summary>
		/// True when the term id is marked Aramaic ("(AR)").
		/// </summary>
		public static bool IsTermAramaic(string termId)
		{
			return termId.Contains("(AR)");
		}

		/// <summary>
		/// True when the term id is marked deuterocanonical ("(DC)").
		/// </summary>
		public static bool IsTermDeuteroCanonical(string termId)
		{
			return termId.Contains("(DC)");
		}

		/// <summary>
		/// Terms are ordered by id (ordinal).
		/// </summary>
		public int CompareTo(Term other)
		{
			return string.CompareOrdinal(Id, other?.Id);
		}

		/// <summary/>
		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Gets or sets the lemma written in the Latin alphabet (shown in the heading of a term note).
		/// </summary>
		[XmlElement("Transliteration")]
		public string Transliteration { get; set; }
	}
}
