using System.Linq;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// The project's own lexicon, kept in Lexicon.xml. One lexicon object per project: when the
	/// file is read again its contents replace those of the same object, so lexemes already handed
	/// out stay valid. Changes are written when the update lock taken for them is released.
	/// </summary>
	public class XmlLexicon : PersistedProjectFile
	{
		private const string fileName = "Lexicon.xml";

		private readonly LexiconData data = new LexiconData();

		private XmlLexicon(ScrText scrText) : base(scrText, fileName)
		{
			data.ScrText = scrText;
			data.LexiconUpdateLock = UpdateLock;
			Reload();
		}

		/// <summary>
		/// The lexicon of the given project (also holding the word analyses kept in Lexicon.xml).
		/// </summary>
		public static LexiconData Get(ScrText scrText)
		{
			return FromCache(scrText, fileName, relPath => new XmlLexicon(scrText)).data;
		}

		/// <summary>
		/// Puts the contents of a Lexicon.xml file in one form, so that versions of it can be
		/// merged: entries ordered by lexeme id and analyses by word.
		/// </summary>
		public static byte[] CleanLexicon(byte[] lexiconData, ScrText scrText)
		{
			LexiconData lexicon = Memento.GetXml<LexiconData>(lexiconData);
			var entries = new SerializableDictionary<LexemeKey, XmlLexiconEntry>();
			foreach (var kvp in lexicon.Entries.OrderBy(kvp => kvp.Key.Id, System.StringComparer.Ordinal))
				entries[kvp.Key] = kvp.Value;
			lexicon.Entries = entries;
			var analyses = new SerializableDictionary<string, ArrayOfLexeme>();
			foreach (var kvp in lexicon.Analyses.OrderBy(kvp => kvp.Key, System.StringComparer.Ordinal))
				analyses[kvp.Key] = kvp.Value;
			lexicon.Analyses = analyses;
			return Memento.ToXmlBytes(lexicon, true, false);
		}

		/// <summary>
		/// Reads Lexicon.xml into the project's lexicon object; a missing file gives an empty lexicon.
		/// </summary>
		protected override void ReadFromDisk()
		{
			LexiconData read = ReadFile<LexiconData>() ?? new LexiconData();
			data.Language = read.Language;
			data.FontName = read.FontName;
			data.FontSize = read.FontSize;
			data.Analyses = read.Analyses;
			data.Entries = read.Entries;
		}

		/// <summary>
		/// Writes the project's lexicon to Lexicon.xml.
		/// </summary>
		protected override void WriteToDisk()
		{
			SaveFile(data);
		}
	}
}
