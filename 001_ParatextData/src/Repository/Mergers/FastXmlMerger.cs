/*
 * Merges three versions of an XML project file (mine, theirs and an optional common parent) by
 * working on raw element bytes rather than a parsed tree. The result is written into one temporary
 * file and then loaded back into Mine. Merge first checks that all versions parse and share a root
 * element. It then walks the child elements level by level, pairing records either by a configured
 * key or by element name. At each level a whole side wins outright where possible, and the merge
 * recurses into a child only when both sides changed it differently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using NetLoc;

using PtxUtils;

using SIL.IO;
using SIL.Xml;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Merges XML project files element by element.
	/// </summary>
	public class FastXmlMerger : IProjectFileMerger
	{
		/// <summary>
		/// Per-path merge rules, found by exact match of ElementPath against paths built as
		/// "/Root/Child/..."; a path with no entry is merged as a list paired by element name.
		/// </summary>
		private readonly FastXmlMergeInfo[] mergeInfos;
		/// <summary>
		/// The single sink that every merge method appends to, in document order, so recursive
		/// calls extend the same output; each Merge call replaces it with a new temp-file stream.
		/// </summary>
		private FileStream outputStream;

		/// <summary>
		/// Initializes a new instance of the <see cref="FastXmlMerger"/> class.
		/// </summary>
		/// <param name="mergeInfos">The merge infos.</param>
		public FastXmlMerger(params FastXmlMergeInfo[] mergeInfos)
		{
			this.mergeInfos = mergeInfos;
		}

		/// <summary>
		/// Merges the specified merge data.
		/// </summary>
		/// <param name="mergeData">The merge data.</param>
		public void Merge(IProjectFileMergeData mergeData)
		{
			// get root element names
			string rootElementPath;
			// Stays null when Parent is missing, has empty text, or has a different root element,
			// which sends Merge down the two-way path.
			byte[] parentData;
			if (!IsValidData(mergeData, out rootElementPath, out parentData))
				return;

			string tempFile = Path.GetTempFileName();
			try
			{
				outputStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
				if (parentData != null && !IsEmpty(parentData))
					Merge3Way(rootElementPath, mergeData.Mine.Data, mergeData.Theirs.Data, parentData);
				else
					Merge2Way(rootElementPath, mergeData.Mine.Data, mergeData.Theirs.Data);
				// Closing flushes the written bytes before Mine.Read loads the temp file; the
				// second close in finally matters only when an exception skipped this line.
				outputStream.Close();
				mergeData.Mine.Read(tempFile);
			}
			finally
			{
				outputStream?.Close();
				RobustFile.Delete(tempFile);
			}
		}

		/// <summary>
		/// MoveToContent lands on the root, so any later start element is a descendant; a root with
		/// no child elements counts as empty even if it has attributes or text.
		/// </summary>
		private static bool IsEmpty(byte[] documentData)
		{
			using (var reader = XmlReader.Create(new MemoryStream(documentData), CanonicalXmlSettings.CreateXmlReaderSettings(ConformanceLevel.Document)))
			{
				reader.MoveToContent();
				while (reader.Read())
				{
					if (reader.IsStartElement())
						return false;
				}
			}
			return true;
		}

		private void Merge3Way(string rootElementPath, byte[] myData, byte[] theirData, byte[] parentData)
		{
			// compare documents; if they're equal, don't bother trying to merge
			if (CanChooseSimpleWinner(myData, theirData, parentData))
				return;

			// if parent data is empty, don't use it
			if (IsEmpty(parentData))
			{
				Merge2Way(rootElementPath, myData, theirData);
				return;
			}

			var mySplitter = new FastXmlElementSplitter(myData);
			var theirSplitter = new FastXmlElementSplitter(theirData);
			var parentSplitter = new FastXmlElementSplitter(parentData);

			// For the root element "Root" the path looked up is "/Root"; nested calls look up
			// "/Root/Item" and so on.
			FastXmlMergeInfo curInfo = mergeInfos.FirstOrDefault(m => m.ElementPath == rootElementPath);
			// Under a NoMerge rule no element-level merge is attempted: when both sides changed
			// the data, mine is written whole.
			if (curInfo != null && curInfo.KeyType == FastXmlKeyType.NoMerge)
			{
				if (!CanChooseSimpleWinner(myData, theirData, parentData))
					outputStream.Write(myData, 0, myData.Length);
				return;
			}

			// In a three-way merge the header comes from whichever side changed it and the trailer
			// from the parent; in a two-way merge both come from Mine.
			byte[] header = parentSplitter.GetHeader();
			byte[] myHeader = mySplitter.GetHeader();
			// If mine kept the parent header, theirs is used, which is still the parent header
			// when theirs did not change it either; if mine changed it, mine wins even when theirs
			// also changed it.
			header = !ByteArrayKey.AreEqual(myHeader, header) ? myHeader : theirSplitter.GetHeader();
			outputStream.Write(header, 0, header.Length);

			// detect record type
			if (curInfo == null || curInfo.KeyType == FastXmlKeyType.List)
			{
				// record type not recognized, so merge using line ordering
				Merge3WayUsingLists(rootElementPath, mySplitter, theirSplitter, parentSplitter);
			}
			else
			{
				// record type recognized, so merge using unique keys
				Merge3WayUsingMaps(curInfo, mySplitter, theirSplitter, parentSplitter);
			}

			// The closing part always comes from the parent, so edits to it on either side are not
			// carried over.
			byte[] trailer = parentSplitter.GetTrailer();
			outputStream.Write(trailer, 0, trailer.Length);
		}

		/// <summary>
		/// Writes the winning side to outputStream as a side effect and returns true; it returns
		/// false, writing nothing, only when mine and theirs both differ from the parent and from
		/// each other, so callers must write nothing more on true.
		/// </summary>
		private bool CanChooseSimpleWinner(byte[] myData, byte[] theirData, byte[] parentData)
		{
			if (ByteArrayKey.AreEqual(myData, theirData))
			{
				// if both documents are the same, then write my document
				outputStream.Write(myData, 0, myData.Length);
				return true;
			}

			bool changedMine = !ByteArrayKey.AreEqual(myData, parentData);
			bool changedTheirs = !ByteArrayKey.AreEqual(theirData, parentData);

			if (changedMine && !changedTheirs)
			{
				// they haven't changed the document and I have, so write my document
				outputStream.Write(myData, 0, myData.Length);
				return true;
			}

			if (!changedMine)
			{
				// they changed the document and I haven't, so write their document
				outputStream.Write(theirData, 0, theirData.Length);
				return true;
			}

			return false;
		}

		private void Merge3WayUsingMaps(FastXmlMergeInfo curInfo, FastXmlElementSplitter mySplitter, FastXmlElementSplitter theirSplitter, FastXmlElementSplitter parentSplitter)
		{
			string recordName = null;
			Dictionary<ByteArrayKey, SecondaryElement> myMap = BuildMap(curInfo, mySplitter, ref recordName);
			Dictionary<ByteArrayKey, SecondaryElement> theirMap = BuildMap(curInfo, theirSplitter, ref recordName);
			// Null here means neither mine nor theirs has any records, so nothing is written and
			// every parent record is treated as deleted on both sides.
			if (recordName == null)
				return;

			// Parent records must carry the same element name as the records found in mine and
			// theirs, or the merge fails with an exception.
			foreach (SecondaryElement parentItem in parentSplitter.GetSecondLevelElements())
			{
				if (recordName != parentItem.Name)
				{
					throw new ArgumentException(string.Format("Elements in {0} are not all one record type. Expected element was {1} and current element is {2}",
						curInfo.ElementPath, recordName, parentItem.Name));
				}

				ByteArrayKey key = ExtractKey(parentItem, curInfo);
				SecondaryElement myItem;
				myMap.TryGetValue(key, out myItem);
				SecondaryElement theirItem;
				theirMap.TryGetValue(key, out theirItem);
				MergeItems(curInfo.ElementPath, myItem, theirItem, parentItem);

				// Removing matched keys leaves only records added since the parent, which are then
				// merged two-way and appended after the parent-ordered records.
				if (myItem != null)
					myMap.Remove(key);
				if (theirItem != null)
					theirMap.Remove(key);
			}

			// merge new items that were created in mine and theirs
			if (myMap.Count > 0 || theirMap.Count > 0)
				Merge2WayUsingMaps(curInfo, myMap, theirMap);
		}

		/// <summary>
		/// The shared ref recordName makes the first record name seen in any map the only one
		/// allowed, across both calls. When two records share a key, the later one replaces the
		/// earlier.
		/// </summary>
		private Dictionary<ByteArrayKey, SecondaryElement> BuildMap(FastXmlMergeInfo curInfo, FastXmlElementSplitter splitter, ref string recordName)
		{
			var map = new Dictionary<ByteArrayKey, SecondaryElement>();
			foreach (SecondaryElement item in splitter.GetSecondLevelElements())
			{
				if (recordName == null)
				{
					recordName = item.Name;
				}
				else if (recordName != item.Name)
				{
					throw new ArgumentException(string.Format("Elements in {0} are not all one record type. Expected element was {1} and current element is {2}",
						curInfo.ElementPath, recordName, item.Name));
				}

				ByteArrayKey key = ExtractKey(item, curInfo);
				map[key] = item;
			}
			return map;
		}

		/// <summary>
		/// For Element keys, the key is the full bytes, tags included, of the first child element
		/// named KeyName; First throws when no such child exists. For Attribute keys, it is the
		/// UTF-8 bytes of the attribute value.
		/// </summary>
		private static ByteArrayKey ExtractKey(SecondaryElement item, FastXmlMergeInfo curInfo)
		{
			switch (curInfo.KeyType)
			{
				case FastXmlKeyType.Element:
					using (var itemSplitter = new FastXmlElementSplitter(item.Bytes))
					{
						byte[] keyData = itemSplitter.GetSecondLevelElements().First(subItem => subItem.Name == curInfo.KeyName).Bytes;
						return new ByteArrayKey(keyData);
					}

				case FastXmlKeyType.Attribute:
					using (var reader = XmlReader.Create(new MemoryStream(item.Bytes), CanonicalXmlSettings.CreateXmlReaderSettings(ConformanceLevel.Fragment)))
					{
						reader.MoveToContent();
						if (reader.MoveToAttribute(curInfo.KeyName))
							return new ByteArrayKey(Encoding.UTF8.GetBytes(reader.Value));

						throw new ArgumentException("Element does not have value for key: " + curInfo.KeyName);
					}
			}

			// List and NoMerge types are routed elsewhere by the callers, so only Element and
			// Attribute keys arrive here.
			throw new NotImplementedException("ExtractKey given an unexpected key type");
		}

		private void Merge3WayUsingLists(string elementPath, FastXmlElementSplitter mySplitter, FastXmlElementSplitter theirSplitter, FastXmlElementSplitter parentSplitter)
		{
			var myList = mySplitter.GetSecondLevelElements().ToList();
			var theirList = theirSplitter.GetSecondLevelElements().ToList();

			foreach (SecondaryElement parentItem in parentSplitter.GetSecondLevelElements())
			{
				// Items pair by element name, first match first; because matched items are
				// removed, repeated names pair in order, so two parent <a> elements meet mine's
				// first and second <a>.
				SecondaryElement myItem = myList.Find(item => item.Name == parentItem.Name);
				SecondaryElement theirItem = theirList.Find(item => item.Name == parentItem.Name);
				MergeItems(elementPath, myItem, theirItem, parentItem);

				if (myItem != null)
					myList.Remove(myItem);
				if (theirItem != null)
					theirList.Remove(theirItem);
			}

			// merge new items that were created in mine and theirs
			if (myList.Count > 0 || theirList.Count > 0)
				Merge2WayUsingLists(elementPath, myList, theirList);
		}

		/// <summary>
		/// An item deleted on one side survives only if the other side changed it; an item deleted
		/// on both sides is dropped. When both sides kept it and it still conflicts, the merge
		/// recurses into it.
		/// </summary>
		private void MergeItems(string elementPath, SecondaryElement myItem, SecondaryElement theirItem, SecondaryElement parentItem)
		{
			if (myItem == null && theirItem == null)
			{
				// both elements were deleted
			}
			else if (myItem != null && theirItem == null)
			{
				// they deleted the item, so keep the item, if I changed it
				if (!ByteArrayKey.AreEqual(myItem.Bytes, parentItem.Bytes))
					outputStream.Write(myItem.Bytes, 0, myItem.Bytes.Length);
			}
			else if (myItem == null)
			{
				// I deleted the item, so keep the item, if they changed it
				if (!ByteArrayKey.AreEqual(theirItem.Bytes, parentItem.Bytes))
					outputStream.Write(theirItem.Bytes, 0, theirItem.Bytes.Length);
			}
			else if (!CanChooseSimpleWinner(myItem.Bytes, theirItem.Bytes, parentItem.Bytes))
			{
				// both updated the item, so merge
				string childPath = elementPath + "/" + parentItem.Name;
				// With elementPath "/Root" and an item named "Item", the child path is
				// "/Root/Item", which selects that level's FastXmlMergeInfo.
				Merge3Way(childPath, myItem.Bytes, theirItem.Bytes, parentItem.Bytes);
			}
		}

		/// <summary>
		/// Callers pass only pairs where both items exist; with no parent to compare, the pair is
		/// merged two-way.
		/// </summary>
		private void MergeItems(string elementPath, SecondaryElement myItem, SecondaryElement theirItem)
		{
			string childPath = elementPath + "/" + myItem.Name;
			Merge2Way(childPath, myItem.Bytes, theirItem.Bytes);
		}

		/// <summary>
		/// Output keeps mine's order, with each matched item merged in place, then adds theirs'
		/// unmatched items. theirList is consumed by the removals.
		/// </summary>
		private void Merge2WayUsingLists(string elementPath, List<SecondaryElement> myList, List<SecondaryElement> theirList)
		{
			foreach (SecondaryElement myItem in myList)
			{
				SecondaryElement theirItem = theirList.Find(item => item.Name == myItem.Name);
				if (theirItem == null)
				{
					outputStream.Write(myItem.Bytes, 0, myItem.Bytes.Length);
				}
				else
				{
					MergeItems(elementPath, myItem, theirItem);
					theirList.Remove(theirItem);
				}
			}

			// write out items unique to their file
			foreach (SecondaryElement item in theirList)
				outputStream.Write(item.Bytes, 0, item.Bytes.Length);
		}

		private void Merge2Way(string rootElementPath, byte[] myData, byte[] theirData)
		{
			// With no parent, an empty side simply yields the other side whole.
			if (IsEmpty(theirData))
			{
				outputStream.Write(myData, 0, myData.Length);
				return;
			}

			if (IsEmpty(myData))
			{
				outputStream.Write(theirData, 0, theirData.Length);
				return;
			}

			var mySplitter = new FastXmlElementSplitter(myData);
			var theirSplitter = new FastXmlElementSplitter(theirData);

			FastXmlMergeInfo curInfo = mergeInfos.FirstOrDefault(m => m.ElementPath == rootElementPath);
			if (curInfo != null && curInfo.KeyType == FastXmlKeyType.NoMerge)
			{
				outputStream.Write(myData, 0, myData.Length);
				return;
			}

			// In two-way merging the header and trailer both come from mine.
			byte[] header = mySplitter.GetHeader();
			outputStream.Write(header, 0, header.Length);

			// detect record type
			if (curInfo == null || curInfo.KeyType == FastXmlKeyType.List)
			{
				// record type not recognized, so merge using line ordering
				Merge2WayUsingLists(rootElementPath, mySplitter.GetSecondLevelElements().ToList(), theirSplitter.GetSecondLevelElements().ToList());
			}
			else
			{
				// record type recognized, so merge using unique keys
				Merge2WayUsingMaps(curInfo, mySplitter, theirSplitter);
			}

			byte[] trailer = mySplitter.GetTrailer();
			outputStream.Write(trailer, 0, trailer.Length);
		}

		private void Merge2WayUsingMaps(FastXmlMergeInfo curInfo, FastXmlElementSplitter mySplitter, FastXmlElementSplitter theirSplitter)
		{
			string recordName = null;
			Dictionary<ByteArrayKey, SecondaryElement> myMap = BuildMap(curInfo, mySplitter, ref recordName);
			Dictionary<ByteArrayKey, SecondaryElement> theirMap = BuildMap(curInfo, theirSplitter, ref recordName);
			Merge2WayUsingMaps(curInfo, myMap, theirMap);
		}

		/// <summary>
		/// Matched keys are removed from theirMap, so the final loop writes only records that exist
		/// in theirs alone.
		/// </summary>
		private void Merge2WayUsingMaps(FastXmlMergeInfo curInfo, Dictionary<ByteArrayKey, SecondaryElement> myMap, Dictionary<ByteArrayKey, SecondaryElement> theirMap)
		{
			foreach (KeyValuePair<ByteArrayKey, SecondaryElement> kvp in myMap)
			{
				SecondaryElement theirItem;
				if (theirMap.TryGetValue(kvp.Key, out theirItem))
				{
					MergeItems(curInfo.ElementPath, kvp.Value, theirItem);
					theirMap.Remove(kvp.Key);
				}
				else
				{
					outputStream.Write(kvp.Value.Bytes, 0, kvp.Value.Bytes.Length);
				}
			}

			// write out items unique to their map
			foreach (SecondaryElement item in theirMap.Values)
				outputStream.Write(item.Bytes, 0, item.Bytes.Length);
		}

		/// <summary>
		/// Returns true only when mine and theirs both parse and have the same root element. If
		/// theirs is invalid, mine is left as is; if mine is invalid, it takes theirs' text. If the
		/// roots differ, the newer file wins through the simple merger.
		/// </summary>
		private bool IsValidData(IProjectFileMergeData mergeData, out string rootPath, out byte[] parentData)
		{
			rootPath = null;
			parentData = null;
			string theirXml = TryReadXml(mergeData.Theirs);
			if (theirXml == null)
				return false;

			string myXml = TryReadXml(mergeData.Mine);
			if (myXml == null)
			{
				mergeData.Mine.Text = mergeData.Theirs.Text;
				return false;
			}

			if (myXml != theirXml)
			{
				// Different root elements!
				SimpleProjectFileMerger.PerformSimpleMerge(mergeData);
				return false;
			}

			if (mergeData.Parent != null && !string.IsNullOrEmpty(mergeData.Parent.Text))
			{
				string parentXml = TryReadXml(mergeData.Parent);
				if (parentXml == myXml)
					parentData = mergeData.Parent.Data;
			}

			rootPath = "/" + myXml;
			return true;
		}

		private static string TryReadXml(IProjectFileClassifier mergeData)
		{
			try
			{
				using (var reader = XmlReader.Create(new MemoryStream(mergeData.Data),
								CanonicalXmlSettings.CreateXmlReaderSettings(ConformanceLevel.Document)))
				{
					reader.MoveToContent();
					string rootElementName = reader.Name;
					// Reading to the end makes the reader check the whole document, since
					// XmlReader raises errors only when it reaches the bad part.
					while (reader.Read()) { }

					return rootElementName;
				}
			}
			catch (Exception ex)
			{
				string errorMessage = ex.Message;
				// Unparseable data is saved aside and the user is told it will be ignored; the
				// null return then stops the merge in IsValidData.
				string fileName = DeferredMerger.SaveFileDataForLater(mergeData);
				string msg = string.Format(Localizer.Str("FastXmlMerger_1", "Attempting to merge invalid data: {0}.") + "\r\n\r\n" +
					Localizer.Str("FastXmlMerger_2", "This data has been stored in the file: {1}. ") + "\r\n\r\n" +
					Localizer.Str("FastXmlMerger_3", "This data will be ignored."),
					errorMessage, fileName);
				Alert.Show(msg, Localizer.Str("FastXmlMerger_4", "Paratext"));
			}
			return null;
		}
	}

	/// <summary>
	/// Describes how the records below an element path are keyed for merging.
	/// </summary>
	public class FastXmlMergeInfo
	{
		public string ElementPath;

		public FastXmlKeyType KeyType;

		public string KeyName;

		/// <summary>
		/// Initializes a new instance of the <see cref="FastXmlMergeInfo"/> class.
		/// </summary>
		/// <param name="elementPath">The element path.</param>
		/// <param name="keyType">Type of the key.</param>
		/// <param name="keyName">Name of the key.</param>
		public FastXmlMergeInfo(string elementPath, FastXmlKeyType keyType, string keyName)
		{
			ElementPath = elementPath;
			KeyType = keyType;
			KeyName = keyName;
		}
	}

	internal sealed class ByteArrayKey
	{
		private readonly byte[] bytes;

		internal ByteArrayKey(byte[] bytes)
		{
			this.bytes = bytes;
		}

		/// <summary>
		/// Each step computes hash*65599 + byte, wrapping on overflow; the bytes {1, 2} give 1 and
		/// then 2 + 64 + 65536 − 1 = 65601.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 0;
			for (int i = 0; i < bytes.Length; i++)
				hash = bytes[i] + (hash << 6) + (hash << 16) - hash;

			return hash;
		}

		public override bool Equals(object obj)
		{
			return AreEqual(bytes, ((ByteArrayKey)obj).bytes);
		}

		/// <summary>
		/// Compares lengths first, then bytes in order, returning at the first difference.
		/// </summary>
		internal static bool AreEqual(byte[] array1, byte[] array2)
		{
			if (array1.Length != array2.Length)
				return false;

			for (int i = 0; i < array1.Length; i++)
			{
				if (array1[i] != array2[i])
					return false;
			}

			return true;
		}
	}
}
