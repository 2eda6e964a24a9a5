/*
 * Reads the metadata keys CSV into DBLMetadataKey records and looks up values for them in a
 * Metadata.xml document. GetDBLMetadataKeys reads the header through ReadCvsLine and checks it
 * against expectedHeader. It then yields one record per data row, padding short rows with defaults
 * and normalizing the flag columns through ConvertToBoolString. GetKeyValuePair builds on this
 * through DBLServices.GetDBLMetadataKeyValuePairs, using the Shared provider's CSV, to return the
 * value for a single key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Paratext.Data.DBLServices 
{
    /// <summary>
    /// This is a collection of services that supports reading the MetadataKeys.csv file
    /// </summary>
    public static class DBLMetadataKeyServices
    {
        #region Keys
        /// <summary>
        /// These strings can be passed as metadataKey to GetKeyValuePair, which compares them
        /// exactly against the CSV's key column.
        /// </summary>
        public const string keyVersion = "typeVersion";
        public const string keyId = "id";
        public const string keyRevision = "revision";
        public const string keyIdentificationName = "nameCommon";
        public const string keyIdentificationNameLocal = "nameCommonLocal";
        public const string keyIdentificationAbbreviation = "nameAbbreviation";
        public const string keyIdentificationAbbreviationLocal = "nameAbbreviationLocal";
        public const string keyIdentificationDescription = "description";
        public const string keyIdentificationDateCompleted = "dateCompleted";
        public const string keyIdentificationScope = "scope";
        public const string keyIdentificationSystemIdParatext = "idParatext";
        public const string keyIdentificationSystemIdParatextCset = "idParatextCset";
        public const string keyIdentificationSystemIdPtreg = "idPtreg";
        public const string keyTypeIsConfidential = "confidential";
        public const string keyLanguageName = "languageName";
        public const string keyLanguageNameLocal = "languageNameLocal";
        public const string keyLanguageLdml = "languageLDMLId";
        public const string keyLanguageIso = "languageCode";
        public const string keyLanguageRod = "languageDialectCode";
        public const string keyCountryIso = "countryCode";
        public const string keyCountryName = "countryName";
        public const string keyPromotionPromoVersionInfo = "pubPromoVersionInfo";
        public const string keyArchiveStatusDateUpdated = "dateUpdated";
        public const string keyArchiveStatusComments = "comments";
        #endregion

        /// <summary>
        /// The first CSV line must begin with this text, matched case-sensitively, and extra
        /// columns after it are allowed. Its nine names also set the row width that short rows are
        /// padded to.
        /// </summary>
        internal const string expectedHeader = "entrytype,typeversion,key,name,xpath,sort,important,xhtml,required";
        
        /// <summary>
        /// Returns a key-value pair from metadata for a given key if it exists, otherwise returns null
        /// </summary>
        /// <param name="doc">The full Metadata.xml document for which to get the metadata value</param>
        /// <param name="metadataKey">The string key for which to retrieve the metadata Value/key pair</param>
        /// <returns>A DblMetadataKeyValuePair with Mdk and XPathValue populated, or null if the metadataKEy was not found</returns>
        public static DBLServices.DBLMetadataKeyValuePair GetKeyValuePair(System.Xml.XmlDocument doc, string metadataKey)
        {
            // The filter ignores the document and matches on Key only. Pairs arrive ordered by
            // Sort, so a key listed twice yields its lowest-Sort row, and an absent key yields
            // null. Each call re-reads the CSV.
            return
                DBLServices.GetDBLMetadataKeyValuePairs(MetadataKeysCsvProviderFactory.Create(DBLSchemaSelections.Shared), doc,
                        (xml, mdkValuePair) => mdkValuePair.Mdk.Key == metadataKey)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Parses a Line of CSV
        /// </summary>
        public static string ReadCvsLine(StreamReader stream, out string [] fields)
        {
            // At end of stream fields stays null, so callers must test the returned line before
            // touching fields.
            fields = null;
            string line = stream.ReadLine();
            if (line == null)
                return null;
            // A comma splits only when an even number of quotes follows it to the end of the line,
            // so commas inside quotes stay put: a,"b,c",d gives a, "b,c" and d, with the quotes
            // kept. ExplicitCapture keeps Regex.Split from inserting the group's captured text as
            // extra fields.
            fields = Regex.Split(line, ",(?=([^\"]*\"[^\"]*\")*[^\"]*$)", RegexOptions.ExplicitCapture);
            fields = fields.Select(x => x.Trim()).ToArray();
            return line;
        }

        /// <summary>
        ///  Returns the list of MetadataKey.csv data from a csv stream.
        /// </summary>
        public static IEnumerable<DBLMetadataKey> GetDBLMetadataKeys(IMetadataKeysCsvProvider csvProvider)
        {
            using (StreamReader reader = new StreamReader(csvProvider.MetadataKeysCsv))
            {
                string[] fields;
                string line = ReadCvsLine(reader, out fields);
                // An empty stream is reported with a NullReferenceException rather than by
                // returning no keys.
                if (line == null)
                    throw new NullReferenceException("Expected non-empty metadatakeys.csv");
                string [] expectedColumns = expectedHeader.Split(',');
                if (!line.StartsWith(expectedHeader,StringComparison.InvariantCulture))
                    throw new Exception(
                        "Expected headers(" + expectedHeader + ")," + Environment.NewLine +
                        "but got headers  (" + line + ")");
                while ((line = ReadCvsLine(reader, out fields)) != null)
                {
                    // A blank line is skipped rather than parsed as a one-field row.
                    if (String.IsNullOrEmpty(line))
                        continue;
                    // The defaults line up with the nine columns: five empty strings, "0" for
                    // Sort, then False for the three flags. Skip appends only the missing tail, so
                    // a six-field row gains three False values.
                    if (fields.Length < expectedColumns.Length)
                    {
                        // Metadata.xml doesn't require every column
                        var forAbsentValues = Enumerable.Repeat(String.Empty, 5).Concat(new [] { "0", Boolean.FalseString, Boolean.FalseString, Boolean.FalseString });
                        fields = fields.Concat(forAbsentValues.Skip(fields.Length)).ToArray();
                    }
                    // Because this is an iterator, a bad Sort number or flag throws
                    // FormatException during enumeration, not at the call. The reader closes when
                    // enumeration ends or is disposed.
                    yield return new DBLMetadataKey
                        {
                            EntryType = fields[0],
                            TypeVersion = fields[1],
                            Key = fields[2],
                            Name = fields[3],
                            XPath = fields[4],
                            Sort = int.Parse(fields[5]),
                            IsImportant = Boolean.Parse(ConvertToBoolString(fields[6])),
                            IsXhtml = Boolean.Parse(ConvertToBoolString(fields[7])),
                            IsRequired = Boolean.Parse(ConvertToBoolString(fields[8])),
                        };
                }
            }
        }

        /// <summary>
        /// Values that are already true or false in any case pass through unchanged, because
        /// Boolean.Parse ignores case. A single T or F in any case maps to the full word, so "t"
        /// gives "True". Anything else is returned as is for Boolean.Parse to reject.
        /// </summary>
        private static string ConvertToBoolString(string s)
        {
            string str = s.ToUpperInvariant();
            if (str == Boolean.TrueString.ToUpperInvariant() || str == Boolean.FalseString.ToUpperInvariant())
                return s;
            switch (str)
            {
                case "T":
                    return Boolean.TrueString;
                case "F":
                    return Boolean.FalseString;
                default:
                    return s;
            }
        }

        public class DBLMetadataKey
        {
            public string EntryType { get; set; }
            public string TypeVersion { get; set; }
            public string Key { get; set; }
            public string Name { get; set; }
            public string XPath { get; set; }
            public int Sort { get; set; }
            public bool IsImportant { get; set; }
            public bool IsXhtml { get; set; }
            public bool IsRequired { get; set; }

            /// <summary>
            /// The flags print as "!", "xhtml" and "*" or as empty text, not as the CSV's boolean
            /// words, so this is a display form of the row.
            /// </summary>
            public override string ToString()
            {
                string imp = IsImportant ? "!" : "";
                string xhtml = IsXhtml ? "xhtml" : "";
                string req = IsRequired ? "*" : "";
                return String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                    EntryType, TypeVersion, Key, Name, XPath, Sort, imp, xhtml, req);
            }
        }
    }
}
