using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Paratext.Data.DBLServices 
{
    /// <summary>
    /// The Relax NG Schema repository for Paratext metdata.
    /// <remarks>
    /// Provides a way to lookup relax-ng schemas by version, and selection type (bundle vs shared).
    /// </remarks>
    /// </summary>
    public static class DBLSchemaProvider
    {
        /// <summary>
        /// Allow the dblEntryResources document to be overriden via a local dblEntryResources.xml file in the settings directory.
        /// <remarks>
        /// This can be used for debugging syncable literal translations / textbundles.
        /// </remarks>
        /// </summary>
        public static bool AllowDblEntryResourcesOverride = false;

        private const string dblEntryResourcesXml = "dblEntryResources.xml";

        /// <summary>
        /// With no version given, this uses the first metadata-upload.rng schema in the resources
        /// document.
        /// </summary>
        internal static Stream GetLatestMetadataRng()
        {
            return GetSchemaStream("metadata-upload.rng");
        }

        internal static Stream GetMetadataRng(string version)
        {
            return GetSchemaStream("metadata-upload.rng", version);
        }

        internal static Stream GetSchemaStream(string name, string version = null)
        {
            // The resources document is loaded and parsed again on every call.
            var bundleSchemas = XDocument.Load(DBLSchemaProvider.GetDblEntryResources()).XPathSelectElements("DBLEntryResources/schema").Where (e => e.Element("name")?.Value == name).ToArray();
            // First throws InvalidOperationException when no schema has this name, or when none
            // has the requested version.
            var bundleSchema = version != null ? bundleSchemas.First(e => e.Element("version")?.Value == version) : bundleSchemas.First();
            // The schema text is stored as base64 of gzip data inside the cdata element.
            var ms = new MemoryStream(Convert.FromBase64String(bundleSchema.Element("cdata")?.Value ?? ""));
            var outStream = new MemoryStream();
            using (var dcompress = new GZipStream(ms, CompressionMode.Decompress))
                dcompress.CopyTo(outStream);
            // The stream is rewound so the caller can read it from the start. The caller owns it
            // and should dispose it.
            outStream.Seek(0, SeekOrigin.Begin);
            return outStream;
        }

        internal static Stream GetDblEntryResources()
        {
            // The settings-directory file is used only when the override flag is set, a settings
            // directory exists and the file is present. Otherwise the embedded resource is used.
            if (IsDblEntryResourcesOverriden())
            {
                return File.OpenText(GetDBLEntryResourceOverrideFilePath()).BaseStream;
            }
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Paratext.Data.DBLServices."+dblEntryResourcesXml);
        }

        /// <summary>  Resource Style Sheets, and Schemas for metadata validation.
        /// </summary>
        public static string GetDBLEntryResourceOverrideFilePath()
        {
            return Path.Combine(ScrTextCollection.SettingsDirectory, dblEntryResourcesXml);
        }

        public static bool IsDblEntryResourcesOverriden()
        {
            return AllowDblEntryResourcesOverride && 
                   ScrTextCollection.SettingsDirectory != null && 
                   File.Exists(GetDBLEntryResourceOverrideFilePath());
        }

        internal static Stream GetMetadataTemplates()
        {
            var element = XDocument.Load(DBLSchemaProvider.GetDblEntryResources())
                .XPathSelectElement("DBLEntryResources/metadataTemplates[@processor='SmartFormat']");
            // Encoded as ASCII, so any non-ASCII character in the templates becomes '?'. When
            // there is no SmartFormat templates element, the stream is empty.
            return new MemoryStream(Encoding.ASCII.GetBytes(element?.ToString() ?? ""));
        }

        internal static Stream GetMetadataKeysCsv(string type)
        {
            var container = XDocument.Load(DBLSchemaProvider.GetDblEntryResources())
                .XPathSelectElements("DBLEntryResources/metadataKeys")
                .Where(x => x.Attribute("entryType")?.Value == type)
                .Select(x => x.Element("cdata"));
            // Only the cdata marked text/csv is used. When none matches, the stream is empty, and
            // reading keys from it then throws.
            var element = container.FirstOrDefault(cd => cd.Attribute("contentType")?.Value == "text/csv");
            return new MemoryStream(Encoding.ASCII.GetBytes(element?.Value ?? ""));
        }
    }


    public static class DBLSchemaServices
    {
        /// <summary> Return the DBL "Type/Medium" that matches the Digital Bundling "Category/Meidum"  There is a mismatch is GBC naming.
        /// </summary>
        public static string GetTypeMedium(DBLSchemaSelections selection)
        {
            // Shared and TextBundleMetadata both map to "text". Any other selection throws.
            switch (selection)
            {
                case DBLSchemaSelections.AudioBundleMetadata:
                    return "audio";
                case DBLSchemaSelections.TextBundleMetadata:
                    return "text";
                case DBLSchemaSelections.PrintBundleMetadata:
                    return "print";
                case DBLSchemaSelections.Shared:
                    return "text";
                default: // Need to pass the medium schema
                    throw new NotImplementedException(selection.ToString());
            }
        }
    }
}
