using System;

namespace Paratext.Data.DBLServices
{
    public static class DBLSchemaProviderFactory
    {
        /// <summary>
        /// Creates a schema provider for validating Metadata.xml documents.
        /// </summary>
        public static IRelaxNgSchemaProvider Create(DBLSchemaSelections select)
        {
            // Audio, print and text bundles all currently validate against metadata schema version
            // 2.2.1. Shared uses the first metadata schema listed in the resources.
            switch (select)
            {
                case DBLSchemaSelections.AudioBundleMetadata:
                    return new AudioBundleLatestSchemaProvider();
                case DBLSchemaSelections.TextBundleMetadata:
                    return new TextBundleLatestSchemaProvider();
                case DBLSchemaSelections.Shared:
                    return new SharedSchemaProvider();
                case DBLSchemaSelections.PrintBundleMetadata:
                    return new PrintBundleLatestSchemaProvider();
                case DBLSchemaSelections.Usx:
                    return new UsxLatestSchemaProvider();
                default:
                    throw new ArgumentException("not implemented", nameof(select));
            }
        }
    }

    public static class MetadataKeysCsvProviderFactory
    {
        /// <summary>
        /// Creates a csv provider for getting information about which metadata to display.
        /// </summary>
        public static IMetadataKeysCsvProvider Create(DBLSchemaSelections select)
        {
            // Only text bundles and Shared have a keys table, and both read the "text"
            // metadataKeys entry.
            switch (select)
            {
                case DBLSchemaSelections.TextBundleMetadata:
                    return new TextBundleLatestSchemaProvider();
                case DBLSchemaSelections.Shared:
                    return new SharedSchemaProvider();
                default:
                    throw new ArgumentException("not implemented", nameof(select));
            }
        }
    }

    /// <summary>
    /// This is the latest schema representing the Paratext USX schema.
    /// </summary>
    public class UsxLatestSchemaProvider : IRelaxNgSchemaProvider
    {
        public System.IO.Stream SchemaRng => DBLSchemaProvider.GetSchemaStream("usx.rng");
    }

    /// <summary>
    /// This is the latest schema representing the Audio Format Digital Bundle.
    /// </summary>
    public class AudioBundleLatestSchemaProvider : IRelaxNgSchemaProvider
    {
        /// <summary>
        /// Each read of SchemaRng decodes a fresh stream from the resources.
        /// </summary>
        public System.IO.Stream SchemaRng => DBLSchemaProvider.GetMetadataRng("2.2.1");
    }

    /// <summary>
    /// This is the latest schema representing the Print Format Digital Bundle.
    /// </summary>
    public class PrintBundleLatestSchemaProvider : IRelaxNgSchemaProvider
    {
        public System.IO.Stream SchemaRng => DBLSchemaProvider.GetMetadataRng("2.2.1");
    }

    /// <summary>
    /// This is the latest schema representing the Complete Text Format Digital Bundle.
    /// </summary>
    public class TextBundleLatestSchemaProvider : IRelaxNgSchemaProvider, IMetadataKeysCsvProvider
    {
        public System.IO.Stream SchemaRng => DBLSchemaProvider.GetMetadataRng("2.2.1");
        public System.IO.Stream MetadataTemplates => DBLSchemaProvider.GetMetadataTemplates();
        public System.IO.Stream MetadataKeysCsv => DBLSchemaProvider.GetMetadataKeysCsv("text");
    }

    /// <summary>
    /// This is the latest schema representing the shared Schema.
    /// </summary>
    public class SharedSchemaProvider : IRelaxNgSchemaProvider, IMetadataKeysCsvProvider
    {
        public System.IO.Stream SchemaRng => DBLSchemaProvider.GetLatestMetadataRng();
        public System.IO.Stream MetadataKeysCsv => DBLSchemaProvider.GetMetadataKeysCsv("text");
    }
}
