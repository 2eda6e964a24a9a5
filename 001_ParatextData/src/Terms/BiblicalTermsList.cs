using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using JetBrains.Annotations;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
    [PublicAPI]
    [XmlRoot("BiblicalTermsList")]
    public sealed class BiblicalTermsList
    {
        // ReSharper disable UnusedMember.Local
        private readonly List<string> duplicatedTerms = new List<string>();

        /// <summary>
        /// Maps each term id to its position in terms. Any change to the order or content of terms
        /// must be followed by UpdateIndexDictionary, or lookups return the wrong term.
        /// </summary>
        private readonly Dictionary<string, int> idToIndexDictionary = new Dictionary<string, int>();
        private List<Term> terms = new List<Term>();
        private ScrVers versification = ScrVers.Original;
        // ReSharper restore UnusedMember.Local
        /// <summary>
        /// Gets all Terms in this TermsList.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Term> Terms
        {
            // Returns the live list, not a copy.
            get { return terms; }
        }

        /// <summary>
        /// Gets the duplicated term ids encountered after loading the list (should be empty).
        /// </summary>
        [XmlIgnore]
        public List<string> DuplicatedTerms
        {
            get { return duplicatedTerms; }
        }

        /// <summary>
        /// Has internal visibility so features can add/remove slim versions of terms or to access
        /// for serialization purposes.
        /// </summary>
        [XmlElement("Term")]
        public List<Term> SerializableTerms
        {
            get
            {
                return terms;
            }
            internal set
            {
                // Replacing the list only rebuilds the index. The new terms are neither sorted nor
                // converted to this versification here.
                terms = value;
                UpdateIndexDictionary();
            }
        }

        /// <summary>
        /// Versification of the biblical term references.  The list will always be in
        /// sorted order according to its versification.
        /// </summary>
        [XmlElement("Versification")]
        [PublicAPI]
        public ScrVers Versification
        {
            get { return versification; }
            set
            {
                // Null falls back to ScrVers.Original, so the list always has a versification.
                versification = value == null ? ScrVers.Original : value;
                UpdateTermVersifications();
            }
        }

        /// <summary>
        /// Gets or sets the caption
        /// </summary>
        [XmlElement("Caption")]
        [PublicAPI]
        public string Caption { get; set; }

        /// <summary>
        /// Gets the user friendly description
        /// </summary>
        [PublicAPI]
        [XmlElement("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Applies the term's versification to the term.
        /// </summary>
        public void UpdateTermVersifications()
        {
            // Only sets each term's versification; references already stored are not converted.
            foreach (Term term in terms)
                term.Versification = Versification;
        }

        /// <summary>
        /// Adds the specified term to the list.
        /// </summary>
        [PublicAPI]
        public void AddTerm(Term term, bool forExport = false)
        {
            // Rejects a repeated id before anything is converted or added.
            if (GetIndexOf(term.Id) > -1)
                throw new ArgumentException("Biblical term already in list " + term.Id);
            AddTermInternal(term, forExport);
            // Keeps the list sorted and rebuilds the index, since sorting moves positions.
            SortTerms();
        }

        /// <summary>
        /// Removes the specified term from the list.
        /// </summary>
        [PublicAPI]
        public void RemoveTerm(string termId)
        {
            // The id is normalized before lookup, and an unknown id is silently ignored.
            termId = termId.NormalizeIdIfNeeded();
            int index = GetIndexOf(termId);
            if (index > -1)
                terms.RemoveAt(index);

            // Reindexed even when nothing was removed. Removing shifts every later position down
            // by one.
            UpdateIndexDictionary();
        }

        /// <summary>
        /// Gets the <see cref="Term"/> with the specified term ID.
        /// </summary>
        [PublicAPI]
        public Term this[string termId]
        {
            get
            {
                int index = GetIndexOf(termId);
                // Returns null for an id that is not in the list.
                return index > -1 ? terms[index] : null;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global because it is used by features but can't be marked
        // PublicAPI with the other test methods.
        internal void AddTermInternal(Term term, bool forExport = false)
        {
            // Export keeps references in their own versification. Otherwise every reference is
            // converted to this list's versification before it is stored.
            if (!forExport)
            {
                foreach (Verse reference in term.References)
                {
                    VerseRef verseRef = reference.VerseRef;
                    // VerseRef is a value type, so the converted copy must be written back to the
                    // reference. Changing only the local would leave the stored reference
                    // untouched.
                    verseRef.ChangeVersification(versification);
                    reference.VerseRef = verseRef;
                }
            }
            // Appends without sorting or reindexing. Callers must follow with SortTerms or
            // UpdateIndexDictionary.
            terms.Add(term);
        }

        /// <summary>
        /// Sorts the terms.
        /// </summary>
        internal void SortTerms()
        {
            terms.Sort();
            UpdateIndexDictionary();
        }

        /// <summary>
        /// Updates the index dictionary.
        /// </summary>
        internal void UpdateIndexDictionary()
        {
            idToIndexDictionary.Clear();
            duplicatedTerms.Clear();

            for (int i = 0; i < terms.Count; i++)
            {
                Term term = terms[i];
                // Null terms and terms without an id get no index and cannot be found by id.
                if (term?.Id != null)
                {
                    // The first occurrence of an id keeps the dictionary slot and later ones are
                    // only recorded as duplicates. Every term with an id still gets its own
                    // position in Index.
                    if (idToIndexDictionary.ContainsKey(term.Id))
                        duplicatedTerms.Add(term.Id);
                    else
                        idToIndexDictionary[term.Id] = i;
                    term.Index = i;
                }
            }
        }

        private int GetIndexOf(string termId)
        {
            int index;
            // A null termId throws here, because Dictionary does not accept null keys.
            return idToIndexDictionary.TryGetValue(termId, out index) ? index : -1;
        }
    }
}
