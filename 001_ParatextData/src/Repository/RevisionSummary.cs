/*
 * Reads and writes the description of a repository revision, which can be plain text or a Summary
 * XML document. The XML form holds a comment, machine and application details, merge messages,
 * reverted files and an optional normalization flag. Parse accepts both forms, and ToXmlString
 * writes the XML form through a shared XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PtxUtils;

namespace Paratext.Data.Repository
{
    // ReSharper disable InconsistentNaming
    [XmlRoot("Summary")]
    public class RevisionSummary
    {
        private static readonly XmlSerializer serializer = PtxUtils.Memento.CreateXmlSerializer(typeof(RevisionSummary));

        public string Comment;
        public string MachineName = "";
        public string ApplicationVersion = "";
        public string DBLRevisionNumber;
        [XmlElement("MergeMessage")]
        public List<MergeMessage> MergeMessages = new List<MergeMessage>();
        [XmlElement("RevertedFile")]
        public List<RevertedFile> RevertedFiles = new List<RevertedFile>();
        [XmlElement("IsNormalizationChange", IsNullable = true)]
        public bool? IsNormalizationChange;

        private RevisionSummary()
        {
        }

        public RevisionSummary(string comment)
        {
            Comment = comment;
        }

        public RevisionSummary(string comment, List<MergeMessage> mergeMessages)
        {
            Comment = comment;
            MergeMessages = mergeMessages;
        }

        /// <summary>
        /// XmlSerializer calls this method by naming convention, so the element is written only
        /// when the flag has a value; null leaves it out.
        /// </summary>
        public bool ShouldSerializeIsNormalizationChange()
        {
            return IsNormalizationChange.HasValue;
        }

        public static RevisionSummary Parse(string description)
        {
            // Null or empty input gives a summary with a null comment. Text not starting with '<'
            // is taken as a plain comment, and XML that fails to deserialize also falls back to
            // using the whole text as the comment.
            if (string.IsNullOrEmpty(description))
                return new RevisionSummary(null);

            if (!description.StartsWith("<", StringComparison.Ordinal))
                return new RevisionSummary(description);

            try
            {
                return serializer.Deserialize(new StringReader(description)) as RevisionSummary;
            }
            catch
            {
                return new RevisionSummary(description);
            }
        }

        public string ToXmlString()
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("", ""); // don't need namespaces

            var bldr = new StringBuilder();
            // With no XML declaration, indentation and CRLF line breaks, the result is just the
            // Summary element as text.
            var settings = new XmlWriterSettings
            {
                Indent = true, OmitXmlDeclaration = true, NewLineChars = "\r\n"
            };
            var writer = XmlWriter.Create(bldr, settings);
            serializer.Serialize(writer, this, ns);
            return bldr.ToString();
        }

        public override string ToString()
        {
            return ToXmlString();
        }
    }

    /// <summary>
    /// One reverted file, written as the attributes revision and file. RevisionChangeInfo compares
    /// FileName with the revision's affected paths to set FileChange.WasUndone.
    /// </summary>
    public class RevertedFile
    {
        [XmlAttribute("revision")]
        public string RevisionId;
        [XmlAttribute("file")]
        public string FileName;

        private RevertedFile()
        {
        }

        public RevertedFile(string revisionId, string fileName)
        {
            RevisionId = revisionId;
            FileName = fileName;
        }
    }
}
