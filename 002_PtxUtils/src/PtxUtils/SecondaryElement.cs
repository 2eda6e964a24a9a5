namespace PtxUtils
{
	/// <summary>
	/// A child element of a document's root element, as its bytes in the document.
	/// </summary>
	public sealed class SecondaryElement
	{
		/// <summary>
		/// Creates the element from its name and bytes.
		/// </summary>
		public SecondaryElement(string name, byte[] bytes)
		{
			Name = name;
			Bytes = bytes;
		}

		/// <summary>
		/// The element's name (with any prefix).
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The element's bytes, from its start tag to its end tag.
		/// </summary>
		public byte[] Bytes { get; }
	}
}
