// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// One list in a plug-in's XML data: where it is and what keys its items.
	/// </summary>
	public sealed class XMLDataMergeLevel
	{
		/// <summary>Creates a merge level.</summary>
		public XMLDataMergeLevel(string root, string listItemKeyExpression)
		{
			Root = root;
			ListItemKeyExpression = listItemKeyExpression;
		}

		/// <summary>XPath of the list's element.</summary>
		public string Root { get; }

		/// <summary>XPath, relative to a list item, of the item's key.</summary>
		public string ListItemKeyExpression { get; }
	}
}
