using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Paratext.Data.Checking;
using PtxUtils;
using PtxUtils.Files;
using SIL.Scripture;

namespace Paratext.Data.Find
{
	/// <summary>
	/// A collection of VerseListItems - for use in VerseListHandler - not specific to any Scripture text
	/// </summary>
	public class VerseListItemCollection
	{
		/// <summary>
		/// Null means the tooltip falls back to HeaderText; setting it to null restores that
		/// fallback.
		/// </summary>
		private string headerToolTip;

		/// <summary>
		/// Constructor for serialization only
		/// </summary>
		public VerseListItemCollection()
		{
			List = new List<VerseListItem>();
		}

		/// <summary>
		/// Constructor for VerseListHandler
		/// </summary>
		/// <param name="scrTextName"></param>
		/// <param name="headerText"></param>
		/// <param name="inputList"></param>
		/// <param name="lemma"></param>
		/// <param name="baseIndex"></param>
		/// <param name="meaningIndex"></param>
		/// <param name="bookNum"></param>
		public VerseListItemCollection(string scrTextName, HexId scrTextId, string headerText,
			List<VerseListItem> inputList,
			string lemma, int baseIndex, int meaningIndex, int bookNum)
		{
			ScrTextName = scrTextName;
			ScrTextId = scrTextId;
			List = inputList;
			HeaderText = headerText;
			Lemma = lemma;
			BaseIndex = baseIndex;
			MeaningIndex = meaningIndex;
			BookNum = bookNum;
		}

		/// <summary>
		/// The handler for then lookup that made the list
		/// </summary>
		[XmlIgnore]
		public VerseListHandler ListHandler { get; set; }

		/// <summary>
		/// Actual list
		/// </summary>
		public List<VerseListItem> List { get; set; }

		/// <summary>
		/// Text put above the list in the panel: eg "EN.USXEdtTitle.txt; Adoption (gal)"
		/// </summary>
		public string HeaderText { get; set; }

		/// <summary>
		/// Put this on the tooltip of the control that handles this header text.
		/// </summary>
		[XmlIgnore]
		public string HeaderToolTipText
		{
			get => headerToolTip ?? HeaderText;
			set => headerToolTip = value;
		}

		/// <summary>
		/// Name of the Scripture text that generated the list
		/// </summary>
		public string ScrTextName { get; set; }

		/// <summary>
		/// Id of the Scripture text that generated the list
		/// </summary>
		public HexId ScrTextId { get; set; }

		/// <summary>
		/// Lemma of lookup
		/// </summary>
		public string Lemma { get; set; }

		/// <summary>
		/// Base Index of lookup
		/// </summary>
		public int BaseIndex { get; set; }

		/// <summary>
		/// Meaning Index of lookup
		/// </summary>
		public int MeaningIndex { get; set; }

		/// <summary>
		/// Book of lookup
		/// </summary>
		public int BookNum { get; set; }

		/// <summary>
		/// Set the header text and format it properly
		/// </summary>
		/// <param name="description">This could be a filename, or could just be a description</param>
		/// <param name="projectName"></param>
		public void SetHeaderText(string projectName, string description)
		{
			// A null description leaves the current HeaderText as it is.
			if (description == null)
				return;
			HeaderText = FormatHeaderText(projectName, description);
		}

		/// <summary>
		/// Sets the HeaderToolTipText.
		/// </summary>
		/// <param name="projectName"></param>
		/// <param name="description"></param>
		public void SetTooltipText(string projectName, string description)
		{
			if (description != null)
				HeaderToolTipText = FormatHeaderText(projectName, description);
		}

		/// <summary>
		/// The text format here is used by VerseListHandler.OnNotifyChange()
		/// </summary>
		/// <param name="projectName"></param>
		/// <param name="description"></param>
		/// <returns></returns>
		private static string FormatHeaderText(string projectName, string description)
		{
			// HEB and GRK are both shown as "HEB/GRK", so lists made from either one get the same
			// header prefix.
			if (projectName == "HEB" || projectName == "GRK")
				projectName = "HEB/GRK";

			// With the default pattern the result is like "HEB/GRK; Adoption (gal)".
			return string.Format(NetLoc.Localizer.Str("VerseListItemCollection_1", "{0}; {1}"), projectName, description);
		}

		/// <summary>
		/// Save the XML of this list to the specified location
		/// </summary>
		/// <param name="fileName"></param>
		public void Save(string fileName)
		{
			// The extension test ignores case, so ".TXT" is also saved as text. Get uses the same
			// rule, so a file is read back in the format it was saved in.
			if (fileName.ToLowerInvariant().EndsWith(".txt"))
				BackupFileUtils.WriteFileCreatingBackup(fileName, SaveAsText);
			else
				BackupFileUtils.WriteFileCreatingBackup(fileName, SaveAsXml);
		}

		/// <summary>
		/// Save the list in plain text format. Each line is like:
		/// GEN 1:1 "In the beginning"
		/// </summary>
		/// <param name="fileName"></param>
		private void SaveAsText(string fileName)
		{
			using (TextWriter output = new StreamWriter(fileName, false, Encoding.UTF8))
			{
				// Only the first valid item's versification is recorded, and only when it is not
				// English. The reader assumes English when the line is absent.
				VerseRef? verseRef = FirstValidVerseRef();
				if (verseRef != null && verseRef.Value.Versification != ScrVers.English)
					output.WriteLine("Versification=" + verseRef.Value.Versification.Name);

				if (!string.IsNullOrEmpty(HeaderText))
					output.WriteLine("#Header=" + HeaderText.Replace("\n", @"\n"));

				// Each line is the item's ToString(). Lines are joined with CRLF and there is no
				// trailing newline.
				string text = string.Join("\r\n", List.Select(item => item.ToString()));
				output.Write(text);
			}
		}

		/// <summary>
		/// Save the list in XML format.
		/// </summary>
		/// <param name="fileName"></param>
		public void SaveAsXml(string fileName)
		{
			XmlSerializer ser = Memento.CreateXmlSerializer(typeof(VerseListItemCollection));
			TextWriter tw = new StreamWriter(fileName);
			using (tw)
				ser.Serialize(tw, this);
		}

		/// <summary>
		/// Get the list with the specified file name
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static VerseListItemCollection Get(string fileName)
		{
			if (!File.Exists(fileName))
				return null;
			// A missing file gives null rather than an exception.
			return fileName.ToLowerInvariant().EndsWith(".txt") ? GetFromText(fileName) : GetFromXml(fileName);
		}

		private static VerseListItemCollection GetFromText(string fileName)
		{
			using (TextReader input = new StreamReader(fileName, Encoding.UTF8))
			{
				// English is the default because SaveAsText writes no versification line for
				// English lists.
				string versificationName = "English";
				ScrVers versification = ScrVers.English;
				string line;
				VerseListItemCollection collection = new VerseListItemCollection();
				while ((line = input.ReadLine()) != null)
				{
					string lowerCase = line.ToLowerInvariant();
					// This must be checked before the generic "#" skip below, or the header would
					// be dropped as a comment. Everything after the first '=' is kept, including
					// any further '=' signs.
					if (lowerCase.StartsWith("#header="))
					{
						collection.HeaderText = line.Substring(line.IndexOf('=') + 1).Replace(@"\n", "\n");
						continue;
					}
					// Blank lines and any other "#" lines are skipped as comments.
					if (line == "" || line.StartsWith("#"))
						continue;
					if (lowerCase.StartsWith("versification="))
					{
						// 14 is the length of "versification=".
						string tempVersificationName = line.Trim().Substring(14);
						// If the name is unknown and the user continues, the versification set
						// earlier stays in effect.
						if (Versification.Table.Implementation.Exists(tempVersificationName))
						{
							versificationName = tempVersificationName;
							versification = new ScrVers(versificationName);
						}
						else if (!WarningMessage(string.Format(
							NetLoc.Localizer.Str("VerseListItemCollection_2", "The file uses an unknown versification: {0}"),
							tempVersificationName)))
						{
							break;
						}

						continue;
					}

					// Splits into at most 3 parts: book, chapter:verse and the rest of the line.
					// For example, GEN 1:1 "In the beginning" gives "GEN", "1:1" and "\"In the
					// beginning\"".
					string[] parts = line.Split(new[] { ' ' }, 3);

					if (parts.Length < 2)
					{
						if (WarningMessage(string.Format(
							NetLoc.Localizer.Str("VerseListItemCollection_3", "Some of the text is in the wrong format: {0}"), line)))
						{
							continue;
						}

						break;
					}

					string verseRefString = parts[0] + " " + parts[1];
					// Trim removes every leading and trailing quote. A line with no message gives
					// "".
					string verseText = parts.Length > 2 ? parts[2].Trim('"') : "";

					try
					{
						VerseRef vRef = new VerseRef(verseRefString, versification);
						// Loaded items are always Information, whatever type they had when saved.
						collection.List.Add(new VerseListItem(vRef, verseText, VerseListItemType.Information));
					}
					catch
					{
						// Any exception from parsing the reference counts as an invalid reference.
						if (!WarningMessage(string.Format(
							NetLoc.Localizer.Str("VerseListItemCollection_4", "Invalid verse reference: {0}"), line)))
						{
							break;
						}
					}
				}

				// If the user chose to stop, the items read so far are still returned.
				return collection;
			}
		}

		private static bool WarningMessage(string text)
		{
			text = text.Replace('\0', ' '); // null doesn't display nicely!
			// True only when the user answers Yes.
			return Alert.Show(
				NetLoc.Localizer.Str("VerseListItemCollection_5", "There was a problem reading the list.") + "\n" + text + "\n\n" +
				NetLoc.Localizer.Str("VerseListItemCollection_6", "Do you want to continue reading the file?"), NetLoc.Localizer.Str("VerseListItemCollection_7", "Paratext"),
				AlertButtons.YesNo) == AlertResult.Yes;
		}

		/// <summary>
		/// Get the verse list item collection by deserializing the specified file
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns>null if the file can't be deserialized</returns>
		public static VerseListItemCollection GetFromXml(string fileName)
		{
			try
			{
				using (TextReader txtReader = new StreamReader(fileName))
				{
					XmlSerializer deserializer = Memento.CreateXmlSerializer(typeof(VerseListItemCollection));
					return (VerseListItemCollection)deserializer.Deserialize(txtReader);
				}
			}
			catch (InvalidOperationException)
			{
				// Only InvalidOperationException, which XmlSerializer uses for malformed content,
				// becomes null. I/O errors still propagate.
				return null;
			}
		}

		/// <summary>
		/// Add the list items from the other list to this list.
		/// Changes the new lists to the versification of the existing list if needed.
		/// Treat a list without a valid start verse as a list in English.
		/// </summary>
		/// <param name="other"></param>
		public void AddToList(VerseListItemCollection other)
		{
			// otherFirst comes from other and thisFirst from this list.
			VerseRef? otherFirst = other.FirstValidVerseRef();
			VerseRef? thisFirst = FirstValidVerseRef();
			// When either list has no valid reference, no conversion is done and raw BBBCCCVVV
			// values are compared.
			if (otherFirst != null && thisFirst != null)
			{
				if (otherFirst.Value.Versification != thisFirst.Value.Versification)
				{
					// Use the versification of the existing list.
					// Change the versification of the new list to be the same as the existing list.
					foreach (VerseListItem item in other.List)
					{
						// Items in other are changed in place, so other stays converted after this
						// call.
						if (item.ValidVerseRef)
						{
						item.Selection.VerseRef = ChangeVersification(item.Selection.VerseRef, thisFirst.Value.Versification);
						item.Selection.EndVerseRef = ChangeVersification(item.Selection.EndVerseRef, thisFirst.Value.Versification);
						}
					}
				}
			}

			// Items are deduplicated only against this list's existing start verses. Items in
			// other with the same verse but a different message are dropped, and duplicates within
			// other are all added.
			var myRefList = BBBCCCVVVPresent(List);
			List.AddRange(other.List.Where(vli => !myRefList.Contains(vli.BBBCCCVVV())));
			// Sorting uses VerseListItem.CompareTo.
			List.Sort();
		}

		/// <summary>
		/// Remove items shared by the lists using the mapping to versification of this list's first valid location
		/// </summary>
		/// <param name="other"></param>
		public void RemoveFromList(VerseListItemCollection other)
		{
			var thisFirstValid = FirstValidVerseRef();
			// If this list has no valid reference, the other list's values are used without
			// mapping.
			var otherRefList = (thisFirstValid == null) ? BBBCCCVVVPresent(other.List) : BBBCCCVVVPresent(other.List, thisFirstValid.Value.Versification);

			// Matching uses the start verse only. Items without a valid reference give 0 on both
			// sides, so they match each other.
			List = List.Where(vli => !otherRefList.Contains(vli.BBBCCCVVV())).ToList();
		}

		/// <summary>
		/// Only keep items shared by the lists using the mapping to versification of this list's first valid location
		/// </summary>
		/// <param name="other"></param>
		public void SharedWithList(VerseListItemCollection other)
		{
			var thisFirstValid = FirstValidVerseRef();
			var otherRefList = (thisFirstValid == null) ? BBBCCCVVVPresent(other.List) : BBBCCCVVVPresent(other.List, thisFirstValid.Value.Versification);

			// Same matching rule as RemoveFromList, including 0 for items without a valid
			// reference.
			List = List.Where(vli => otherRefList.Contains(vli.BBBCCCVVV())).ToList();
		}

		/// <summary>
		/// Returns the first valid VerseRef or null if there is none.
		/// </summary>
		/// <returns></returns>
		public VerseRef? FirstValidVerseRef()
		{
			// This is the first valid item in list order, not the lowest reference.
			var found = List.Find(item => item.ValidVerseRef);
			return found?.Selection.VerseRef;
		}

		private static HashSet<int> BBBCCCVVVPresent(IEnumerable<VerseListItem> aList, ScrVers targetVersification)
		{
			var list = new HashSet<int>();
			foreach (var vrefValue in aList.Select(vli => vli.BBBCCCVVV(targetVersification)))
			{
				list.Add(vrefValue);
			}

			return list;
		}

		private static HashSet<int> BBBCCCVVVPresent(IEnumerable<VerseListItem> aList)
		{
			var list = new HashSet<int>();
			foreach (var vrefValue in aList.Select(vli => vli.BBBCCCVVV()))
			{
				list.Add(vrefValue);
			}

			return list;
		}

		private static VerseRef ChangeVersification(VerseRef vref, ScrVers targetVersification)
		{
			vref = vref.Clone();
			vref.ChangeVersificationWithRanges(targetVersification);
			return vref;
		}
	}

	/// <summary>
	/// A simple structure used to contain Verse Start Ref, Verse End Ref, and a message (such as the quote).
	/// This is not specific to any Scripture text.
	/// </summary>
	public sealed class VerseListItem : IComparable<VerseListItem>
	{
		/// <summary>
		/// Constructor for serialization only
		/// </summary>
		public VerseListItem()
		{
		}

		/// <summary>
		/// Construct an information item - not tied to any text. Will be displayed as ## &lt;message&gt;.
		/// </summary>
		/// <param name="message"></param>
		public VerseListItem(string message) : this((ScriptureSelection)null, "## " + message, VerseListItemType.Information)
		{
		}

		/// <summary>
		/// Construct a VerseListItem instance
		/// </summary>
		public VerseListItem(ScriptureSelection selection, string message, VerseListItemType type = VerseListItemType.Error)
		: this(selection, message, MessageId.None, type)
		{
		}

		/// <summary>
		/// Construct a VerseListItem, a convenience overload when ScriptureSelection is not available.
		/// </summary>
		public VerseListItem(VerseRef vref, string message, VerseListItemType type = VerseListItemType.Error)
		: this(new ScriptureSelection(vref, "", 0), message, MessageId.None, type)
		{
		}

		/// <summary>
		/// Construct a VerseListItem from a checking error.
		/// </summary>
		public VerseListItem(ScriptureSelection selection, string message, PtxUtils.Enum<MessageId> messageId, VerseListItemType type = VerseListItemType.Error)
		{
			Selection = selection;
			Message = message;
			MessageID = messageId;
			Type = type;
		}

		/// <summary>
		/// Form an extendable list item.
		/// </summary>
		/// <param name="selection">Scripture context</param>
		/// <param name="itemData">Info about the extended item</param>
		public VerseListItem(ScriptureSelection selection, IExtendedItemData itemData)
		{
			Selection = selection;
			ExtendedData = itemData;
			MessageID = MessageId.None;
			Message = "";
			Type = VerseListItemType.Extended;
		}

		/// <summary>
		/// Some sections are highlighted differently (different color). This allows that.
		/// </summary>
		public VerseListItemType Type { get; set; }

		/// <summary>
		/// Id of message. This allows the user to check for corrections to be made for certain checks that failed or filter out checks that
		/// are not important. It our message is constructed using several pieces of data, this is the overall check that the message is for.
		/// </summary>
		public PtxUtils.Enum<MessageId> MessageID { get; set; }

		/// <summary>
		/// true if the check was explicitly denied by the user.
		/// </summary>
		public bool Denied { get; set; }

		/// <summary>
		/// Text message.
		/// In the Lists, the message will be shown in quotes after the reference
		/// (unless either the message or the selected text are empty).
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Location and quote of Scripture
		/// </summary>
		public ScriptureSelection Selection { get; set; }

		/// <summary>
		/// Extended data for an item that can be extended.
		/// </summary>
		[XmlIgnore]
		public IExtendedItemData ExtendedData { get; }

		/// <summary>
		/// Verse reference of the verse
		/// </summary>
		public VerseRef? VerseReference => Selection?.VerseRef;

		/// <summary>
		/// Is the verse ref set to something valid?
		/// </summary>
		public bool ValidVerseRef => VerseReference is { IsDefault: false };

		/// <summary>
		/// Used by VerseListPanel while sorting. This read-only value is calculated
		/// every time it's needed unless there is no valid start Verse reference.
		/// </summary>
		/// <returns></returns>
		public int BBBCCCVVV()
		{
			// Every missing or default reference maps to 0, so all such items collide in the verse
			// sets.
			if (!ValidVerseRef)
				return 0;
			// For example, JHN 3:16 gives 43003016.
			return Selection.VerseRef.BBBCCCVVV;
		}

		/// <summary>
		/// Get the BBBCCCVVV value, but change to the target versification first.
		/// </summary>
		/// <param name="targetVersification"></param>
		/// <returns></returns>
		public int BBBCCCVVV(ScrVers targetVersification)
		{
			if (!ValidVerseRef)
				return 0;

			var vRef = Selection.VerseRef;

			// Mapping happens only when the versifications differ.
			if (vRef.Versification != targetVersification)
			{
				vRef = vRef.Clone();
				vRef.ChangeVersificationWithRanges(targetVersification);
			}

			return vRef.BBBCCCVVV;
		}

		/// <summary>
		/// Compare 2 VerseListItem items by VerseRef + SelectedText.
		/// Empty selections always sort lower.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(VerseListItem other)
		{
			// Items with no selection sort before all others.
			if (Selection == null && other.Selection == null)
				return 0;
			if (Selection == null && other.Selection != null)
				return -1;
			if (Selection != null && other.Selection == null)
				return 1;	// They're different. We already know that one is null for sure.
			// Compare VerseRef & SelectedText, with those that have a valid verse ref sorting higher.
			return Selection.CompareTo(other.Selection);
		}

		public override bool Equals(object other)
		{
			var otherItem = other as VerseListItem;
			if (otherItem == null)
				return false;
			// Equality follows CompareTo, so Message, Type, MessageID and Denied are ignored.
			return CompareTo(otherItem) == 0;
		}

		/// <summary>
		/// The hash is computed once. Selection must not change while the item is in a hashed
		/// collection.
		/// </summary>
		private int? hashCode;

		public override int GetHashCode()
		{
			if (hashCode.HasValue)
				return hashCode.Value;
			if (Selection == null)
				hashCode = 0;
			else
			{
				hashCode = ((Selection.VerseRef.IsDefault ? "" : Selection.VerseRef.ToString()) +
							Selection.SelectedText).GetHashCode();
			}
			return hashCode.Value;
		}

		/// <summary>
		/// Useful for testing and debugging
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			string output = "";
			if (ValidVerseRef)
				output = Selection.VerseRef + " ";
			// Message takes precedence. Quoted selected text is used only when Message is empty,
			// and a whitespace-only selection adds nothing.
			if (Message != "")
				output += Message;
			else if (Selection.SelectedText.Trim() != "")
				output += "\"" + Selection.SelectedText + "\"";
			// SaveAsText writes this string, so the localized "Denied" suffix is saved and reads
			// back as part of the message.
			if (Denied)
				output += " (" + NetLoc.Localizer.Str("VerseListItemCollection_8", "Denied") + ")";
			return output;
		}
	}
}
