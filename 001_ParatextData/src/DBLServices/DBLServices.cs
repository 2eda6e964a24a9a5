using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;

namespace Paratext.Data.DBLServices 
{
    /// <summary>
    /// Main collected services that implement serialization to and from the DBL metadata specification
    /// </summary>
    public static class DBLServices
    {
        /// <summary>
        /// Factory method to create default empty metadata.xml based on Projects metadataTemplate.
        /// Should only be used in cases where starting from scratch and there is no SerializedMetadata.
        /// </summary>
        /// <returns>The empty metadata.</returns>
        public static XmlDocument CreateEmptyMetadata(string[] xpathSeq)
        {
            // Starts from an empty document, so the first xpath has to create the root element.
            // Paths are built in the given order, which fixes the element order.
            var metadata = new XmlDocument();
            foreach (var xpath in xpathSeq)
            {
                // Add any missing nodes.  This is not creating default values.
                XPathToXML.CreateXPath(metadata,xpath);
            }
            return metadata;
        }

        /// <summary>A factory method for creating metadata from key value pairs.
        /// Not all keys need be present.  Missing keys will not be added into the transformation.
        /// If attempting to create empty nodes like issuerNote, use a key value like empty string.
        /// </summary>
        /// <param name="dict">
        /// A dictionary of XPath to Xml.
        /// </param>
        public static XmlDocument CreateXmlWithValues(System.Collections.IDictionary dict, XmlDocument doc = null)
        {
            if (doc == null)
            {
                doc = new XmlDocument();
            }

            // Paths are applied in the dictionary's enumeration order, and that order decides
            // where newly created nodes are placed among their siblings.
            var keys = dict.Keys.Cast<string>();
            foreach (string xpath in keys)
            {
                // Each xpath exists in the document, or it is created explicitly enough for us to set a value.
                var keyNode = doc.SelectSingleNode(xpath) ?? XPathToXML.CreateXPath(doc, xpath);
                if (keyNode != null)
                {
                    string value = (string)dict[xpath];
                    switch (keyNode.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Element values are parsed as XML markup, so a value containing '<'
                            // or '&' has to be well-formed or this throws. Attribute values are
                            // stored as literal text.
                            keyNode.InnerXml = value; // Some XHtml nodes will get structure.
                            break;
                        case XmlNodeType.Attribute:
                            keyNode.Value = value;
                            break;
                        default:
                            // A path ending at a text node or any other node type is rejected.
                            throw new ArgumentException($"unsupported node type {keyNode.NodeType}");
                    }
                }
                // else nothing to do. Safeguarded above.
            }
            return doc;
        }

        /// <summary>
        /// Adds an element for which there is only one instance in the schema
        /// </summary>
        /// <param name="dataDict"></param>
        /// <param name="docSeq"></param>
        /// <param name="docSeqKey"></param>
        /// <param name="dataValue"></param>
        internal static void AddSimpleValue(IDictionary<string, string> dataDict, IList<string> docSeq, string docSeqKey, string dataValue)
        {
            CheckDocKey(docSeq, docSeqKey);
            // Dictionary.Add throws if this key was already added.
            dataDict.Add(docSeqKey, dataValue);
        }

        private static void CheckDocKey(IList<string> docSeq, string docSeqKey)
        {
            if (!docSeq.Contains(docSeqKey)) 
                throw new ArgumentException($"docSeq does not have key {docSeqKey}");
        }

        /// <summary>
        /// Adds an element that appears in an ordered list of occurrences within the schema.
        /// An XPath-like index of that element in the list is computed and added to the data dictionary
        /// along with the value.
        /// </summary>
        /// <param name="dataDict"></param>
        /// <param name="docSeq"></param>
        /// <param name="docSeqKey"></param>
        /// <param name="elementIndex">1-based position in the array at and past which the element should be inserted</param>
        /// <param name="dataValue"></param>
        public static void AddArrayValue(IDictionary<string, string> dataDict, string[] docSeq, string docSeqKey, int elementIndex, string dataValue)
        {
            CheckDocKey(docSeq, docSeqKey);
            string dictKey = BuildArrayXPath(docSeqKey, elementIndex);
            dataDict.Add(dictKey, dataValue);
        }

        /// <summary>
        /// A separate function to support testing
        /// </summary>
        /// <param name="docSeqKey"></param>
        /// <param name="elementIndex"></param>
        /// <returns></returns>
        internal static string BuildArrayXPath(string docSeqKey, int elementIndex)
        {
            // The key must contain exactly one "[]". For example, ("identification/name[]", 3)
            // gives "identification/name[3]".
            if (!docSeqKey.Contains("[]")) ReportUnsupportedSyntax(docSeqKey, "missing '[]'");
            CheckMultipleBrackets(docSeqKey);
            // Indexes are 1-based, as in XPath, so 0 or a negative number is rejected.
            if (elementIndex < 1) throw new ArgumentException($"elementIndex({elementIndex}) needs to be >= 1");
            return docSeqKey.Replace("[]", $"[{elementIndex}]");
        }

        /// <summary>
        /// Returns an "xpath" that could be a key into the docSeq
        /// Some Xpaths have elements with specific indices and this needs to be reduced to a generic element index.
        ///  Example, maps element[index] to element[].  
        /// Examples:
        ///   In:  identification/name[12]    or     identification/name[@subtype='abbreviation]   
        /// Out:   identification/name[]
        /// </summary>
        internal static string GeneralizeXPath(string xpath)
        {
            // A path without brackets is already in its general form.
            if (!xpath.Contains("[")) return xpath;

            CheckMultipleBrackets(xpath);
            SeparateXPathArrayParts(xpath, out string preBracket, out string insideBracket, out string after);
            
            // An attribute predicate such as [@subtype='x'] names its own docSeq entry, so it is
            // returned unchanged.
            if (insideBracket.StartsWith("@") && insideBracket.Contains("=")) return xpath;
            if (int.TryParse(insideBracket, out int elementIndex))
                return preBracket + "[]" + after;

            // Any other bracket content, such as [last()] or a non-numeric value, throws.
            ReportUnsupportedSyntax(xpath, insideBracket);
            return null; // not reachable
        }


        /// <summary>
        /// Splits on the first '[' and then on the first ']' after it. For "a/b[2]/c" this gives
        /// "a/b", "2" and "/c".
        /// </summary>
        private static void SeparateXPathArrayParts(string xpath, out string elementPath, out string filter, out string afterEndBracket)
        {
            xpath.SplitOnce("[", out elementPath, out string beforeEnd);
            beforeEnd.SplitOnce("]", out filter, out afterEndBracket);
        }

        private static void CheckMultipleBrackets(string xpath)
        {
            if (xpath.IndexOf("[") != xpath.LastIndexOf("["))
                ReportUnsupportedSyntax(xpath, "multiple []");
        }

        private static void ReportUnsupportedSyntax(string xpath, string syntax)
        {
            throw new ArgumentException($"xpath({xpath}) has unsupported syntax: {syntax}");
        }

        /// <summary>
        /// Given an Xml doc this provides a list of XPaths of each element.
        /// 
        /// </summary>
        public static IEnumerable<string> ExtractXPaths(string xmlDoc, bool includeListIndexes=false)
        {
            var transform = new XslCompiledTransform();
            // The stylesheet is loaded and compiled from the embedded resource on every call.
            transform.Load(XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(DBLServices), "xml_2_xpath.xsl")));
            var output = new StringWriter();
            
            // Need to create an XmlReader because it can throw for malformed xml.
            var reader = new XmlTextReader(new StringReader(xmlDoc));
            // With the resolver turned off, external entities and DTDs named in the input are not
            // fetched.
            reader.XmlResolver = null;
            transform.Transform(reader, null, output);

            // This is an iterator, so the transform runs only when enumeration starts, and errors
            // in malformed XML surface at that point.
            using (var sr = new StringReader(output.ToString()))
            {
                // Each numeric index, such as [12], becomes "[]" so that paths match their general
                // docSeq entries. Attribute predicates are left as they are.
                Regex rgx = new Regex(@"\[[0-9]+\]",RegexOptions.Compiled);
                string line;
                while((line = sr.ReadLine()) != null)
                {
                    if (includeListIndexes)
                        yield return line;
                    else
                        yield return rgx.Replace(line, "[]");
                }
            }
        }

        [Serializable]
        public class DocSeqDictionary : SortedDictionary<string, string>
        {
            public DocSeqDictionary(IList<string> docSeq) : base(new DocSeqComparer(docSeq))
            {
            }
        }

        public class DocSeqComparer : IComparer<string>
        {
            public IList<string> docSeq;
            public DocSeqComparer(IList<string> docSeq)
            {
                this.docSeq = docSeq;
            }

            /// <summary> Required to create sorted output wrt to the DocSeq definition.  Comparer to assist in sorting XPath strings based on their presence in docSeq.
            /// </summary>
            /// <remarks>
            /// public - For unit testing purpose
            /// </remarks>
            public int Compare(string x, string y)
            {
                // Keys are ordered first by the docSeq position of their general form and then by
                // their numeric index. Any key whose general form is not in docSeq throws, which
                // also makes inserting it into DocSeqDictionary throw.
                if (x == y)
                    return 0;

                var xgen = GeneralizeXPath(x);
                var ygen = GeneralizeXPath(y);

                var ix = docSeq.IndexOf(xgen);
                var iy = docSeq.IndexOf(ygen);

                CheckKeyInDocSeq(ix, xgen);
                CheckKeyInDocSeq(iy, ygen);

                var results = ix.CompareTo(iy);
                // The positions are equal only when both keys share a general form, so in this
                // case both carry a numeric index, for example name[2] before name[10].
                if (results == 0 && xgen != x)
                {
                    var xarray = ExtractXPathArrayIndex(x);
                    var yarray = ExtractXPathArrayIndex(y);
                    return xarray.CompareTo(yarray);
                }
                return results;
            }


            private static int ExtractXPathArrayIndex(string xpath)
            {
                SeparateXPathArrayParts(xpath, out string elementPath, out string filter, out string afterEndBracket);
                // Compares indexes as integers, not as text, so 10 sorts after 9.
                return int.Parse(filter);
            }

            private static void CheckKeyInDocSeq(int ikey, string key)
            {
                if (ikey == -1) throw new ArgumentException($"Key({key}) not supported in document");
            }
        }

        public class DBLMetadataKeyValuePair : Tuple<DBLMetadataKeyServices.DBLMetadataKey, string>
        {
            public DBLMetadataKeyValuePair(DBLMetadataKeyServices.DBLMetadataKey item1, string item2) : base(item1, item2)
            {
            }

            public DBLMetadataKeyServices.DBLMetadataKey Mdk => Item1;
            public string XPathValue => Item2;
            
        }
        
        public static bool FilterMetadataKeys(DBLMetadataKeyValuePair mdkValuePair, string typeVersion,
                        bool isImportant, HashSet<string> skipKeys, bool skipEmptyValues)
        {
            DBLMetadataKeyServices.DBLMetadataKey mdk = mdkValuePair.Mdk;
            string xpathValue = mdkValuePair.XPathValue;

            // A key is kept only when its importance and typeVersion match exactly and it is not
            // in skipKeys. Keys with empty values are also dropped when skipEmptyValues is set.
            if (mdk.IsImportant != isImportant) return false;
            if (mdk.TypeVersion != typeVersion) return false;
            if (skipKeys.Contains(mdk.Key)) return false;
            if (skipEmptyValues && string.IsNullOrEmpty(xpathValue)) return false;
            return true;
        }

        /// <summary>
        /// This is a filterable "Query" function to get metadata key value pairs from a document (Compatible with VersionHelpers data structure from solution in Github).
        /// </summary>
        /// <param name="schemaProvider">The schema provider that contains the csv file which describe the keys and other metadata about the MetadataKeys.</param>
        /// <param name="doc">The metadata.xml document in which to retrieve corresponding values</param>
        /// <param name="filter">filter delegate to contain rules to filter the returned values.  The should call FilterMetadataKeys but may apply additional rules.</param>
        /// <returns>A list of DBLMetadataKeyValuePairs with Mdk and XPathValue populated.</returns>
        /// <remarks>
        /// The csv are in the predetermined "Display Order".
        /// </remarks>
        public static IEnumerable<DBLMetadataKeyValuePair> GetDBLMetadataKeyValuePairs(IMetadataKeysCsvProvider schemaProvider, XmlDocument doc, Func<XmlDocument, DBLMetadataKeyValuePair, bool> filter)
        {
            // OrderBy is stable, so keys with equal Sort keep their table order. The result is
            // lazy, and each enumeration reads the table again.
            return DBLMetadataKeyServices.GetDBLMetadataKeys(schemaProvider).OrderBy(mdk => mdk.Sort)
                    .Select(mdk => new DBLMetadataKeyValuePair(mdk, GetXpathValue(doc, doc.DocumentElement?.Name, mdk)))
                    .Where(mdkValuePair => filter(doc, mdkValuePair)); 
        }

        private static string GetXpathValue(XmlDocument doc, string rootElementName, DBLMetadataKeyServices.DBLMetadataKey mdk)
        {
            // Key paths are relative to the document's root element, whatever that element's name
            // is. With no root element, the path starts with "//", and no value is found.
            XmlNode xpathNode = doc.SelectSingleNode($"/{rootElementName}/{mdk.XPath}");
            // For xhtml keys the path points inside the markup, so the parent's InnerXml is taken
            // to keep the whole fragment. A missing node gives an empty string.
            return XpathValue(mdk, mdk.IsXhtml ? xpathNode?.ParentNode : xpathNode);
        }
        
        private static string XpathValue(DBLMetadataKeyServices.DBLMetadataKey mdk, XmlNode xpathNode)
        {
            string xpathValue;
            if (mdk.IsXhtml)
            {
                xpathValue = xpathNode != null ? xpathNode.InnerXml : "";
            }
            else
            {
                xpathValue = xpathNode != null ? xpathNode.InnerText : "";
            }
            return xpathValue;
        }
        
    }
}
