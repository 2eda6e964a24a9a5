namespace Paratext.Data.DBLServices
{
	/// <summary>
	/// The DBL schemas and key tables that can be asked for.
	/// </summary>
	public enum DBLSchemaSelections
	{
		/// <summary>Metadata of an audio bundle.</summary>
		AudioBundleMetadata,

		/// <summary>Metadata of a text bundle.</summary>
		TextBundleMetadata,

		/// <summary>Metadata of a print bundle.</summary>
		PrintBundleMetadata,

		/// <summary>The metadata shared by all bundles.</summary>
		Shared,

		/// <summary>USX, the XML form of Scripture text.</summary>
		Usx
	}
}
