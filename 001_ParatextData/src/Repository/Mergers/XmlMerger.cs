using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using PtxUtils;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Three-way merge of XML documents. An element matched by the root of one of the list merge
	/// infos is a list: its child elements are matched by the key the info's child key expression
	/// gives, and merged as a list (added, deleted and changed children of both sides are kept).
	/// Two children with one key that both sides changed are merged the same way, and when they are
	/// no list, <see cref="ResolveConflict"/> decides.
	/// </summary>
	public class XmlMerger : IProjectFileMerger
	{
		private readonly XmlListMergeInfo[] mergeInfos;

		/// <summary>
		/// Creates a merger with the given list rules.
		/// </summary>
		public XmlMerger(params XmlListMergeInfo[] mergeInfos)
		{
			this.mergeInfos = mergeInfos;
		}

		#region Properties
		/// <summary>
		/// Decides an element both sides changed (my, their, parent element; parent may be null):
		/// gives the element to keep, or null to drop it. Default: <see cref="DefaultResolveConflict"/>.
		/// </summary>
		public Func<XPathNavigator, XPathNavigator, XPathNavigator, XPathNavigator> ResolveConflict { get; set; } =
			DefaultResolveConflict;

		/// <summary>
		/// Called with the first element and a later one that has the same key in one list; the
		/// later one is then left out. When null, a duplicate key throws
		/// <see cref="MergeDuplicateKeyException"/>.
		/// </summary>
		public Action<XPathNavigator, XPathNavigator> ResolveDuplicateKey { get; set; }

		/// <summary>
		/// How the order of the children of a list is decided.
		/// </summary>
		public MergeUtils.MergeOrderRules ElementMergeOrderRule { get; set; } = MergeUtils.MergeOrderRules.BothPreservePosition;

		/// <summary>
		/// When one side deleted an element the other changed: true drops it, false keeps the
		/// changed element.
		/// </summary>
		public bool PreferDeletesOverChanges { get; set; }

		/// <summary>
		/// Whether the merged file starts with an XML declaration.
		/// </summary>
		public bool OutputXmlHeader { get; set; } = true;

		/// <summary>
		/// Whether white space between elements is kept as it is in the files.
		/// </summary>
		public bool PreserveWhitespace { get; set; }
		#endregion

		#region Public methods
		/// <summary>
		/// Takes their element: the default way to decide a conflict.
		/// </summary>
		public static XPathNavigator DefaultResolveConflict(XPathNavigator myRoot, XPathNavigator theirRoot,
			XPathNavigator parentRoot)
		{
			return theirRoot ?? myRoot;
		}

		/// <summary>
		/// Merges the three versions of the file into mine. An empty side leaves the other one;
		/// an empty parent is a merge without ancestor.
		/// </summary>
		public void Merge(IProjectFileMergeData mergeData)
		{
			string theirText = mergeData.Theirs.Text;
			if (string.IsNullOrWhiteSpace(theirText))
				return;
			string myText = mergeData.Mine.Text;
			if (string.IsNullOrWhiteSpace(myText))
			{
				mergeData.Mine.Data = mergeData.Theirs.Data;
				return;
			}
			string parentText = mergeData.Parent?.Text;

			XmlElement result = MergeElements(Load(myText), Load(theirText),
				string.IsNullOrWhiteSpace(parentText) ? null : Load(parentText));

			var settings = new XmlWriterSettings
			{
				Indent = true, OmitXmlDeclaration = !OutputXmlHeader, Encoding = new UTF8Encoding(false)
			};
			using (var stream = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(stream, settings))
				{
					if (result != null)
						result.WriteTo(writer);
				}
				mergeData.Mine.Data = stream.ToArray();
			}
		}

		/// <summary>
		/// Merges three elements (parent may be null) and gives the merged element. The given
		/// navigators are not changed.
		/// </summary>
		public XPathNavigator Merge(XPathNavigator mine, XPathNavigator theirs, XPathNavigator parent)
		{
			XmlElement result = MergeElements(Load(mine.OuterXml), Load(theirs.OuterXml),
				parent == null ? null : Load(parent.OuterXml));
			return result?.CreateNavigator();
		}
		#endregion

		#region Private methods
		private XmlElement Load(string xml)
		{
			var doc = new XmlDocument { PreserveWhitespace = PreserveWhitespace };
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		/// <summary>
		/// Merges two changed versions of an element; null drops it.
		/// </summary>
		private XmlElement MergeElements(XmlElement mine, XmlElement theirs, XmlElement parent)
		{
			if (mine.OuterXml == theirs.OuterXml)
				return mine;
			if (parent != null && mine.OuterXml == parent.OuterXml)
				return theirs;
			if (parent != null && theirs.OuterXml == parent.OuterXml)
				return mine;

			XmlListMergeInfo info = mergeInfos.FirstOrDefault(i => IsListRoot(mine, i));
			if (info == null || mine.Name != theirs.Name)
			{
				XPathNavigator resolved = ResolveConflict(mine.CreateNavigator(), theirs.CreateNavigator(),
					parent?.CreateNavigator());
				return (XmlElement)((IHasXmlNode)resolved)?.GetNode();
			}

			List<Item> merged = MergeUtils.MergeLists(Items(mine, info), Items(theirs, info),
				parent != null ? Items(parent, info) : null, item => item.Key,
				(m, t, p) => ResolveItem(m, t, p), null, true, ElementMergeOrderRule,
				ElementMergeOrderRule == MergeUtils.MergeOrderRules.Rule1StrictOrder ? null : (Action<Item, Item>)((m, t) => { }));

			// Attributes changed by them only are taken.
			if (parent != null && SameAttributes(mine, parent))
			{
				mine.Attributes.RemoveAll();
				foreach (XmlAttribute attribute in theirs.Attributes)
					mine.Attributes.Append((XmlAttribute)mine.OwnerDocument.ImportNode(attribute, true));
			}

			// The children of my element are replaced by the merged ones.
			foreach (XmlNode child in mine.ChildNodes.Cast<XmlNode>().Where(n => n is XmlElement || n is XmlWhitespace).ToList())
				mine.RemoveChild(child);
			foreach (Item item in merged)
			{
				XmlNode node = item.Element.OwnerDocument == mine.OwnerDocument
					? item.Element
					: mine.OwnerDocument.ImportNode(item.Element, true);
				mine.AppendChild(node);
			}
			return mine;
		}

		private Item ResolveItem(Item mine, Item theirs, Item parent)
		{
			if (mine != null && theirs != null)
			{
				XmlElement element = MergeElements(mine.Element, theirs.Element, parent?.Element);
				return element == null ? null : new Item(element, mine.Key);
			}
			// One side deleted what the other changed.
			return PreferDeletesOverChanges ? null : mine ?? theirs;
		}

		private static bool IsListRoot(XmlElement element, XmlListMergeInfo info)
		{
			try
			{
				return element.CreateNavigator().Matches(info.Root);
			}
			catch (XPathException)
			{
				return false;
			}
		}

		private static bool SameAttributes(XmlElement element1, XmlElement element2)
		{
			return element1.Attributes.Count == element2.Attributes.Count &&
				element1.Attributes.Cast<XmlAttribute>().All(a => element2.GetAttribute(a.Name) == a.Value && element2.HasAttribute(a.Name));
		}

		/// <summary>
		/// The child elements of a list with their keys; of children with one key only the first
		/// stays (after <see cref="ResolveDuplicateKey"/> saw both).
		/// </summary>
		private List<Item> Items(XmlElement list, XmlListMergeInfo info)
		{
			var items = new List<Item>();
			var byKey = new Dictionary<string, Item>();
			foreach (XmlElement child in list.ChildNodes.OfType<XmlElement>().ToList())
			{
				var item = new Item(child, Key(child, info));
				if (byKey.TryGetValue(item.Key, out Item existing))
				{
					if (ResolveDuplicateKey == null)
						throw new MergeDuplicateKeyException(item);
					XPathNavigator existingNav = existing.Element.CreateNavigator();
					ResolveDuplicateKey(existingNav, child.CreateNavigator());
					// The callback may have put a new element in place of the first one.
					existing.Element = (XmlElement)((IHasXmlNode)existingNav).GetNode();
					continue;
				}
				byKey.Add(item.Key, item);
				items.Add(item);
			}
			return items;
		}

		private static string Key(XmlElement element, XmlListMergeInfo info)
		{
			object value = element.CreateNavigator().Evaluate(info.ChildKey);
			if (value is XPathNodeIterator nodes)
				return nodes.MoveNext() ? nodes.Current.Value : "";
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		#endregion

		/// <summary>
		/// A child of a list: equal to another when their XML is the same.
		/// </summary>
		private sealed class Item
		{
			public XmlElement Element;
			public readonly string Key;

			public Item(XmlElement element, string key)
			{
				Element = element;
				Key = key;
			}

			public override bool Equals(object obj)
			{
				return obj is Item other && other.Element.OuterXml == Element.OuterXml;
			}

			public override int GetHashCode()
			{
				return Element.OuterXml.GetHashCode();
			}

			public override string ToString()
			{
				return Key;
			}
		}
	}
}
