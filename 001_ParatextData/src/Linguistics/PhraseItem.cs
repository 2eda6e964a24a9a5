/*
 * Represents a phrase as an ordered array of WordItem objects, serialized to XML under a phrase
 * root with words elements. A phrase can be built from a ready array or by splitting a string on
 * spaces. It can be printed in two text forms and compared word by word.
 */
namespace Paratext.Data.Linguistics
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot("phrase")]
    public class PhraseItem : Item
    {
        [XmlElement("words")]
        public WordItem[] Items;

        public PhraseItem ()
        {
        }

        public PhraseItem (WordItem[] items)
        {
            Items = items;
        }

        public PhraseItem (string phrase)
        {
            // Splitting on a single space keeps empty entries, so a phrase with two spaces in a
            // row gets an empty word between them.
            string[] words = phrase.Split(' ');
            Items = new WordItem[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                Items[i] = new WordItem(words[i]);
            }
        }

        public override string ToString ()
        {
            // Items[0] is read without a length check, so the phrase needs at least one word
            // before it is printed.
            string strOut = Items[0].ToString();
            for (int i = 1; i < Items.Length; i++)
            {
                strOut += "-" + Items[i];
            }
            return strOut;
        }

        public override string ToSimpleString ()
        {
            string strOut = Items[0].ToSimpleString();
            for (int i = 1; i < Items.Length; i++)
            {
                strOut += " " + Items[i];
            }
            return strOut;
        }

        public override bool Equals (object obj)
        {
            if (!(obj is PhraseItem)) { return (false); }
            PhraseItem that = obj as PhraseItem;
            if (that.Items.Length != Items.Length) { return (false); }
            for (int i = 0; i < Items.Length; i++)
            {
                if (!that.Items[i].Equals(Items[i])) { return (false); }
            }
            return (true);
        }

        public override int GetHashCode ()
        {
            // XOR of the word hashes ignores order, so the same words in another order share a
            // hash code, while Equals still tells them apart by position.
            int code = 0;
            for (int i = 0; i < Items.Length; i++)
            {
                code ^= Items[i].GetHashCode();
            }
            return (code);
        }
    }
}
