namespace Paratext.Data.Encodings
{
	/// <summary>
	/// The form of the text a TECkit converter reads or writes.
	/// </summary>
	enum TECKit_EncodingForm
	{
		/// <summary>Bytes of a legacy encoding.</summary>
		Bytes,
		/// <summary>UTF-8.</summary>
		UTF8,
		/// <summary>UTF-16, little-endian.</summary>
		UTF16LE
	}
}
