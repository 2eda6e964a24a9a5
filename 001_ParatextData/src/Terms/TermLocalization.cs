using System;
using System.Xml.Serialization;

namespace Paratext.Data.Terms
{
    /// <summary>
    /// Term Localization tag (note that there are multiple tags, by language id).
    /// </summary>
    public class TermLocalization : IComparable<TermLocalization>
    {
        private string gloss;
        private string notes;
        private string id;

        /// <summary>
        /// Gets or sets the id that this Localization references (Id)
        /// </summary>
        [XmlAttribute("Id")]
        public string Id
        {
            get { return id; }
            // The id is stored normalized (form C by default), so the same id written in another
            // Unicode form reads back identical.
            set { id = value.Normalize(); }
        }

        /// <summary>
        /// Gets or sets the Localization of the Gloss attribute (Gloss).
        /// </summary>
        [XmlAttribute("Gloss")]
        public string Gloss
        {
            get { return gloss; }
            set { gloss = value; }
        }

        /// <summary>
        /// Gets or sets the text of a Localization Note (Notes)
        /// </summary>
        [XmlText]
        public string Notes
        {
            get { return notes ?? ""; }
            set
            {
                // Surrounding whitespace is dropped and a lone "-" is stored as empty. The getter
                // turns an unset note into "" rather than null.
                notes = value.Trim();
                if (notes == "-")
                    notes = ""; // '-' means no note (use prevalent language)
            }
        }

        /// <summary>
        /// Applies the 60 char line maximum with unbreakable words. This method returns
        /// "initialText+Notes" broken up into lines by spaces so that no line is longer
        /// than this.
        /// </summary>
        /// <param name="initialText">Text to include before Notes when formatting with
        /// wrapping</param>
        /// <returns>Notes formatted with wrapping</returns>
        public string NotesPopup(string initialText)
        {
            string popupNote = initialText + Notes;
            // Text of 60 characters or fewer comes back unchanged, embedded newlines included.
            // Longer text is split on whitespace and refilled, and a word over 60 characters sits
            // alone on its line rather than being cut.
            if (popupNote.Length > 60)
            {
                string[] words = popupNote.Split();
                int lineLen = 0;
                popupNote = "";
                foreach (string word in words)
                {
                    // A new line starts when the word plus the current line length exceeds 60.
                    if (word.Length + lineLen > 60)
                    {
                        popupNote = popupNote + "\n" + word;
                        lineLen = word.Length;
                    }
                    else
                    {
                        if (popupNote != "")
                            popupNote += " ";
                        popupNote += word;
                        // The +1 counts the space written before the next word.
                        lineLen += (word.Length + 1);
                    }
                }
            }
            return popupNote;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Gloss;
        }

        #region IComparable<TermLocalization> Members

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order of the objects being compared.
        /// The return value has the following meanings:
        /// Less than zero – This object is less than the <paramref name="other"/> parameter.
        /// Zero – This object is equal to <paramref name="other"/>.
        /// Greater than zero – This object is greater than <paramref name="other"/>.
        /// </returns>
        public int CompareTo(TermLocalization other)
        {
            // Orders by Gloss alone, using the current culture's string comparison. Two
            // localizations with the same gloss compare equal.
            return Gloss.CompareTo(other.Gloss);
        }
        #endregion
    }
}
