using PtxUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// An exception that get thrown when you try to get plugin XML Merging keys with invalid input.
	/// </summary>
	[Serializable]
	public class ParatextPluginDataMergeKeysException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ParatextPluginDataMergeKeysException"/> class.
		/// </summary>
		/// <param name="addInContractMemberName">Optional parameter to pass extra parameters.</param>
		/// <param name="message">Optional parameter to pass message with the exception.</param>
		public ParatextPluginDataMergeKeysException(string addInContractMemberName, string message) : this(addInContractMemberName, message, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ParatextPluginDataMergeKeysException"/> class.
		/// </summary>
		/// <param name="addInContractMemberName">Optional parameter to pass extra parameters.</param>
		/// <param name="message">Optional parameter to pass message with the exception.</param>
		/// <param name="innnerException"></param>
		public ParatextPluginDataMergeKeysException(string addInContractMemberName, string message, Exception innnerException) : base($"{addInContractMemberName}: {message}", innnerException)
		{
		}
	}

	/// <summary>
	/// Xml serializable class to load from and save to XML file for
	/// each plugin data file key to override the default XML merge
	/// with jeys to prioritize merging for plugins.
	/// </summary>
	public sealed class PluginDataFileMergeInfo : IPluginDataFileMergeInfo
	{
		/// <summary>
		/// Starts with an empty list, so MergeLevels never throws on a fresh instance or on XML
		/// that has no MergeLevel elements.
		/// </summary>
		public PluginDataFileMergeInfo()
		{
			MergeLevels_ForXml = new List<MergeLevel>();
		}

		/// <summary>
		/// Copies the key and root into new MergeLevel objects, so later changes to the source
		/// levels do not affect this instance.
		/// </summary>
		public PluginDataFileMergeInfo(IPluginDataFileMergeInfo info) : this()
		{
			foreach (var iMergeLevel in info.MergeLevels)
			{
				var mergeLevel = new MergeLevel();
				mergeLevel.MergeKey = iMergeLevel.MergeKey;
				mergeLevel.Root = iMergeLevel.Root;
				MergeLevels_ForXml.Add(mergeLevel);
			}
			RequiresStrictMergeOrder = info.RequiresStrictMergeOrder;
		}

		/// <summary>
		/// Property used by the XmlSerailizer
		/// </summary>
		[XmlElement("MergeLevel")]
		public List<MergeLevel> MergeLevels_ForXml { get; set; }

		/// <summary>
		/// Each read builds a new list, so adding to the result does not change MergeLevels_ForXml.
		/// </summary>
		[XmlIgnore]
		public IList<IMergeLevel> MergeLevels => MergeLevels_ForXml.Cast<IMergeLevel>().ToList();

		/// <summary>
		/// Get or set whether this plugin data file requires strict merge ordering.
		/// </summary>
		[XmlAttribute("strict")]
		public bool RequiresStrictMergeOrder { get; set; }

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			var other = obj as PluginDataFileMergeInfo;
			// Levels are compared in order. The same levels in a different order make the two
			// unequal.
			return other != null && MergeLevels.SequenceEqual(other.MergeLevels) && RequiresStrictMergeOrder == other.RequiresStrictMergeOrder;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Order-sensitive, in keeping with Equals. For two levels with hashes 5 and 7:
			// (0*31+5)*31+7 = 162.
			int levelsHash = MergeLevels_ForXml?.Aggregate(0, (hash, level) => hash * 31 + (level?.GetHashCode() ?? 0)) ?? 0;
			return levelsHash ^ RequiresStrictMergeOrder.GetHashCode();
		}
	}

	/// <summary>
	/// XML serilizeable class for merge level that contains merge key and root for plugin data merging
	/// </summary>
	public sealed class MergeLevel : IMergeLevel
	{
		/// <summary>
		/// Root of the xpath 
		/// </summary>
		[XmlAttribute("root")]
		public string Root { get; set; }

		/// <summary>
		/// Key of the xpath, it will contain the value of attributes concatenated with commas.
		/// </summary>
		[XmlAttribute("key")]
		public string MergeKey { get; set; }

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;
			var other = obj as MergeLevel;
			return other != null && Root == other.Root && MergeKey == other.MergeKey;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR makes a level with its root and key swapped give the same hash. That is allowed,
			// because Equals still tells them apart.
			return (Root != null ? Root.GetHashCode() : 0) ^ (MergeKey != null ? MergeKey.GetHashCode() : 0);
		}
	}

	/// <summary>
	/// XML serializable class to load all plugin merge keys by file key values that you want to merge with a specific key.
	/// </summary>
	public sealed class PluginDataMergeKeys
	{
		public PluginDataMergeKeys()
		{
			// Keyed by plugin data file key. Serialized as File elements.
			DataFiles = new SerializableDictionary<string, PluginDataFileMergeInfo>();
		}

		/// <summary>
		/// Loads all plugin data file merge keys in this Element.
		/// </summary>
		[XmlElement("File")]
		public SerializableDictionary<string, PluginDataFileMergeInfo> DataFiles { get; set; }
	}
}
