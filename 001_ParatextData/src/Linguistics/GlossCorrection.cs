/*
 * Keeps at most one gloss correction per source item for a source/target language pair and stores
 * the list as XML in the glossing directory. XmlSerializer reads and writes the list through the
 * GlossCorrections array property, whose setter clears the dictionary and refills it. Loading
 * returns an empty list for the pair when reading the file raises an IOException, such as a
 * missing file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
	[XmlRoot("glossCorrection")]
	public class GlossCorrection
	{
		[XmlElement("srcItem")] public Item SrcItem;
		[XmlElement("trgtItem")] public Item TrgtItem;
		/// <summary>
		/// A correction built by the parameterless constructor, as XmlSerializer does, scores 1.0
		/// unless the XML gives a score.
		/// </summary>
		[XmlElement("score")] public double Score = 1.0;

		public GlossCorrection()
		{
		}

		public GlossCorrection(Item srcItem, Item trgtItem, double score)
		{
			SrcItem = srcItem;
			TrgtItem = trgtItem;
			Score = score;
		}
	}

	[XmlRoot("glossCorrectionList")]
	public class GlossCorrectionList
	{
		private readonly Dictionary<Item, GlossCorrection> glossCorrection;

		[XmlAttribute("srcLanguage")]
		public string SrcLanguage;

		[XmlAttribute("trgtLanguage")]
		public string TrgtLanguage;

		public GlossCorrectionList()
		{
			this.glossCorrection = new Dictionary<Item, GlossCorrection>();
		}

		public GlossCorrectionList(string srcLanguage, string trgtLanguage)
		{
			SrcLanguage = srcLanguage;
			TrgtLanguage = trgtLanguage;
			glossCorrection = new Dictionary<Item, GlossCorrection>();
		}

		[XmlElement("glossCorrections")]
		public GlossCorrection[] GlossCorrections
		{
			get
			{
				return glossCorrection.Values.ToArray();
			}
			set
			{
				glossCorrection.Clear();
				if (value == null)
					return;
				// Dictionary.Add throws if two loaded corrections share a source item, unlike the
				// Add method below, which replaces.
				foreach (var item in value)
					glossCorrection.Add(item.SrcItem, item);
			}
		}

		public GlossCorrection this[Item srcItem]
		{
			get
			{
				GlossCorrection result;
				// Null when no correction exists for the item.
				glossCorrection.TryGetValue(srcItem, out result);
				return result;
			}
		}

		public void Add(GlossCorrection item)
		{
			glossCorrection[item.SrcItem] = item;
		}

		public void Remove(Item srcItem)
		{
			glossCorrection.Remove(srcItem);
		}

		public static string GetGlossCorrectionPath(string srcLanguage, string trgtLanguage)
		{
			// E.g. languages "aaa" and "bbb" give "Corrections aaa-bbb.xml".
			return Path.Combine(ScrTextCollection.GlossingDirectory, $"Corrections {srcLanguage}-{trgtLanguage}.xml");
		}

		public static GlossCorrectionList LoadGlossCorrectionList(string srcLanguage, string trgtLanguage)
		{
			try
			{
				var serializer = Memento.CreateXmlSerializer(typeof(GlossCorrectionList));
				using (TextReader reader = new StreamReader(GetGlossCorrectionPath(srcLanguage, trgtLanguage)))
				{
                    return (GlossCorrectionList)serializer.Deserialize(reader);
				}
			}
			catch (IOException)
			{
				return new GlossCorrectionList(srcLanguage, trgtLanguage);
			}
		}

		public void SaveGlossCorrectionList()
		{
			var serializer = Memento.CreateXmlSerializer(typeof(GlossCorrectionList));
			TextWriter writer = new StreamWriter(GetGlossCorrectionPath(SrcLanguage, TrgtLanguage));
			serializer.Serialize(writer, this);
			writer.Close();
		}
	}
}
