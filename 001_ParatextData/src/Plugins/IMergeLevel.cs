namespace Paratext.Data.Plugins
{
	/// <summary>
	/// One list in a plug-in data file: the XPath of its root and the key of its items.
	/// </summary>
	public interface IMergeLevel
	{
		/// <summary>XPath of the list's root element.</summary>
		string Root { get; }

		/// <summary>XPath, relative to a list item, of the item's key.</summary>
		string MergeKey { get; }
	}
}
