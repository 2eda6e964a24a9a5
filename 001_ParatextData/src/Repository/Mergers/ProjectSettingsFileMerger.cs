using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using PtxUtils;
using SIL.Scripture;
using static PtxUtils.MergeUtils;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Merger to be used for Paratext.ssf project settings files.
	///	<para>
	///	This merger will attempt to do the same as the XmlMerger, but look for the unique sections in the
	/// ssf file that must be merged in a special way:
	/// 1) The Valid/Invalid Characters consist of spaced out groups of characters - so the first task is to
	/// make sure any space delimited lists of characters in the xml are treated the same as
	/// any other list of characters in the xml file - merged as a list, not as individual lines of text.
	/// 2) The BooksPresent is a BookSet value that uses a special method for merging.
	/// </para>
	/// </summary>
	class ProjectSettingsFileMerger : XmlMerger
	{
		/// <summary>
		/// Only spaces separate items; tabs or newlines stay inside an item.
		/// </summary>
		static readonly char[] spaceArray = new [] { ' ' };

		public ProjectSettingsFileMerger()
			// Children of ScriptureText are matched by their element name
			: base(new XmlListMergeInfo("/ScriptureText", "name(.)"))
		{
			OutputXmlHeader = false;
			PreserveWhitespace = true;
			ResolveConflict = ResolveSsfConflict; // Special merge rules for the Valid/Invalid Characters
		}

		private static XPathNavigator ResolveSsfConflict(XPathNavigator myRoot, XPathNavigator theirRoot, XPathNavigator parentRoot)
		{
			// Element names starting with Valid or Invalid, and the word and pairing lists, hold
			// space-separated items and are merged item by item rather than as whole text.
			if (myRoot.Name.StartsWith("Valid", StringComparison.Ordinal) || myRoot.Name.StartsWith("Invalid", StringComparison.Ordinal) ||
				myRoot.Name == "RepeatableWords" || myRoot.Name == "NonRepeatableWords" ||
				myRoot.Name == "MatchedPairingCharacters" || myRoot.Name == "UnmatchedPairingCharacters")
			{
				//Merge these lists
				MergeSpaceDelemitedListsToMine(myRoot, theirRoot, parentRoot);
				//Use mine's navigator as the new root
				return myRoot;
			}
			if (myRoot.Name == "BooksPresent")
			{
				//Special merge for BooksPresent
				MergeBooksPresent(myRoot, theirRoot, parentRoot);
				return myRoot;
			}

			//Call utility's merger
			return DefaultResolveConflict(myRoot, theirRoot, parentRoot);
		}

		private static void MergeSpaceDelemitedListsToMine(XPathNavigator myRoot, XPathNavigator theirRoot, XPathNavigator parentRoot)
		{
			// Computed from the original inner XML before the lists are split, because splitting
			// with RemoveEmptyEntries drops the leading space.
			bool needSpace = MergedListNeedsSpace(myRoot, theirRoot, parentRoot);
			//Split all 3's into list of strings
			var parent = GetItemsInXml(parentRoot);
			var mine = GetItemsInXml(myRoot);
			var theirs = GetItemsInXml(theirRoot);

			//Merge the lists
			List<string> mergedList = mine.MergeLists(theirs, parent, item => item, (s, s1, arg3) => s);

			//Join them together as one string again, prepending a space when needed
			var mergedChars = string.Join(" ", mergedList);
			// For example, items "a" and "b" with needSpace give " a b".
			myRoot.InnerXml = needSpace ? " " + mergedChars : mergedChars;
		}

		/// <summary>
		/// For setting elements of space delemited characters, we want to maintain our leading whitespace
		/// when it was added or kept on both sides.
		/// </summary>
		private static bool MergedListNeedsSpace(XPathNavigator myRoot, XPathNavigator theirRoot, XPathNavigator parentRoot)
		{
			// A leading space is kept when the ancestor lacked one and either side added it, or
			// when all three sides have it; if only one side removed it from the ancestor, the
			// removal wins.
			if (parentRoot == null || !parentRoot.InnerXml.StartsWith(' '))
			{
				if (myRoot.InnerXml.StartsWith(' ') || (theirRoot != null && theirRoot.InnerXml.StartsWith(' ')))
				{
					return true;
				}
			}
			if (parentRoot != null && parentRoot.InnerXml.StartsWith(' ') && myRoot.InnerXml.StartsWith(' ') && theirRoot != null && theirRoot.InnerXml.StartsWith(' '))
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// When any of the three nodes is null, the element is left exactly as mine, with no book
		/// merge applied.
		/// </summary>
		private static void MergeBooksPresent(XPathNavigator myRoot, XPathNavigator theirRoot, XPathNavigator parentRoot)
		{
			if (myRoot != null && theirRoot != null && parentRoot != null)
			{
				//Create simple book groups from the values in ssf style format ("MATMRKLUKJHNACT...")
				var parentBookSet = new BookSet(parentRoot.Value);
				var theirBookSet = new BookSet(theirRoot.Value);
				var myBookSet = new BookSet(myRoot.Value);

				var mergedBookSet = BookSetX.PerformThreeWayMerge(parentBookSet, myBookSet, theirBookSet);
				// The merged result is written into my node, which is returned as the resolved
				// element.
				myRoot.SetValue(mergedBookSet.Books);
			}
		}

		/// <summary>
		/// A missing node gives an empty list, so an element added or deleted on one side merges as
		/// an empty list.
		/// </summary>
		private static List<string> GetItemsInXml(XPathNavigator root)
		{
			return root != null ?
				root.InnerXml.Split(spaceArray, StringSplitOptions.RemoveEmptyEntries).ToList() :
				new List<string>();
		}
	}
}
