/*
 * A string item for a word stem, serialized under a stem element, that prints as the stem between
 * hyphens, or as bare text in simple form.
 */
namespace Paratext.Data.Linguistics
{
    using System.Xml.Serialization;

    [XmlRoot("stem")]
    public class StemItem : StringItem
    {
        public StemItem ()
        {
        }

        public StemItem (string word) : base(word)
        {
        }

        public override string ToString ()
        {
            return ("-" + Str + "-");
        }

        public override string ToSimpleString ()
        {
            return (Str);
        }
    }
}
