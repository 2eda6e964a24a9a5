using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Checking
{
	/// <summary>
	/// Stores error denials.
	/// </summary>
	public class ErrorMessageDenials : PersistedProjectFile
	{
		#region Constants and fields
		public const string fileName = "ErrorDenials.xml";
		public const string fileNameOld = "Denials.xml";
		public const string legacyFileNameFrmt = "Denials{0}.xml";

		protected ErrorMessageDenialsData data;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="scrText">The ScrText object representing the current project</param>
		protected ErrorMessageDenials(ScrText scrText) : base(scrText, fileName)
		{
			// Loads the data in the constructor so that data is never null once the object exists.
			Reload();
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Get denials from the cache, otherwise new-up an ErrorMessageDenials.
		/// </summary>
		public static ErrorMessageDenials Get(ScrText scrText)
		{
			// Shares one instance per project and file name, so all callers see the same denial
			// set.
			return FromCache(scrText, fileName, (file) => new ErrorMessageDenials(scrText));
		}

		/// <summary>
		/// Indicates whether the error identified by the given message id, verseRef., message, and selected text
		/// has been marked as a denial.
		/// </summary>
		public bool IsDenied(Enum<MessageId> messageId, VerseRef vref,
			string message, string selectedText)
		{
			// A default reference cannot have been stored as a meaningful denial, so it is treated
			// as not denied.
			if (vref.IsDefault)
				return false;

			return data.Denials.ContainsKey(
				CreateKey(messageId, vref, message, selectedText));
		}

		/// <summary>
		/// Add a denial for the error identify by the given message id, verseRef, message,
		/// and selected text.
		/// </summary>
		public void AddDenial(Enum<MessageId> messageId, VerseRef vref,
			string message, string selectedText)
		{
			string key = CreateKey(messageId, vref, message, selectedText);
			// Both add and remove take the write lock, so the change is saved as part of the
			// update.
			using (UpdateLock(true))
			{
				// Adding a duplicate is a no-op; Dictionary.Add would otherwise throw.
				if (data.Denials.ContainsKey(key))
					return;
				data.Denials.Add(key,
					new ErrorMessageDenial(messageId, vref, message, selectedText));
			}
		}

		/// <summary>
		/// Remove a denial for the error identify by the given message id, verseRef, message,
		/// and selected text.
		/// </summary>
		public void RemoveDenial(Enum<MessageId> messageId, VerseRef vref,
			string message, string selectedText)
		{
			string key = CreateKey(messageId, vref, message, selectedText);
			using (UpdateLock(true))
			{
				if (!data.Denials.ContainsKey(key))
					return;
				data.Denials.Remove(key);
			}
		}
		#endregion

		#region Protected overrides
		/// <summary>
		/// Read from file on disk
		/// </summary>
		protected override void ReadFromDisk()
		{
			// A missing or unreadable file yields an empty set instead of null.
			data = this.ReadFile<ErrorMessageDenialsData>() ?? new ErrorMessageDenialsData();
			// Must run after loading: setting ScrText converts every stored reference to the
			// project's current versification.
			data.ScrText = scrText;
		}

		/// <summary>
		/// Write to file on disk
		/// </summary>
		protected override void WriteToDisk()
		{
			this.SaveFile<ErrorMessageDenialsData>(data);
		}
		#endregion

		#region Private helpers
		private static string CreateKey(Enum<MessageId> messageId, VerseRef vref,
			string message, string selectedText)
		{
			// Only messages without a known id use the message text in the key; otherwise the id
			// replaces it, so text changes to known messages keep their denials.
			if (messageId == MessageId.UnknownUseMsgText)
			{
				// Parts are joined with no separator; e.g. "A" + "GEN 1:1" + "x" gives "AGEN
				// 1:1x".
				return message + vref +	selectedText;
			}

			return messageId.ToString() + vref + selectedText;
		}
		#endregion

		#region Inner Classes
		/// <summary>
		/// XML root class
		/// </summary>
		[XmlRoot("Denials")]
		public class ErrorMessageDenialsData
		{
			/// <summary>
			/// Error denials
			/// </summary>
			[XmlElement("Denial")]
			public ErrorMessageDenial[] DenialsInternal
			{
				// Serialization writes the dictionary values, so duplicate keys can never reach
				// the file.
				get => denialsDict.Values.ToArray();
				set
				{
					// Cleared first so that deserializing replaces the current contents rather
					// than merging with them.
					denialsDict.Clear();
					if (value == null)
						return;
					foreach (ErrorMessageDenial denial in value)
					{
						// Throws if the file holds two denials with the same key.
						denialsDict.Add(
							CreateKey(denial.MessageID, denial.VerseRef, denial.Message,
								denial.SelectedText), denial);
					}
				}
			}

			/// <summary>
			/// Scripture text. Used to update the versification of the denials.
			/// </summary>
			[XmlIgnore]
			internal ScrText ScrText
			{
				set
				{
					// Throws if value is null; every current denial reference is rewritten in
					// place.
					var versification = value.Settings.Versification;
					foreach (ErrorMessageDenial denial in denialsDict.Values)
					{
						denial.VerseRef = VerseRefX.UpdateVersification(denial.VerseRef, versification);
					}
				}
			}

			/// <summary>
			/// Denials by their key. Caller is reponsible for setting the versification
			/// if needed.
			/// </summary>
			[XmlIgnore]
			public Dictionary<string, ErrorMessageDenial> Denials => denialsDict;

			/// <summary>
			/// In the past the selected text for paragraph break errors contained a new
			/// line character; now it has a blank space. If the text contains a new line
			/// character and is only white space, replace the line break with a space.
			/// </summary>
			protected void FixLineBreaks()
			{
				// Only selections that are entirely whitespace and contain a newline are changed;
				// the dictionary keys are not rebuilt.
				foreach (ErrorMessageDenial denial in denialsDict.Values.Where(
					denial => denial.SelectedText != null &&
						string.IsNullOrWhiteSpace(denial.SelectedText) &&
						denial.SelectedText.Contains("\n")))
				{
					denial.SelectedText = " ";
				}
			}

			private readonly Dictionary<string, ErrorMessageDenial> denialsDict = new Dictionary<string, ErrorMessageDenial>();
		}

		/// <summary>
		/// Error denial class
		/// </summary>
		public class ErrorMessageDenial
		{
			/// <summary>
			/// Parameterless constructor required by XmlSerializer.
			/// </summary>
			private ErrorMessageDenial()
			{
			}

			public ErrorMessageDenial(Enum<MessageId> messageId, VerseRef vref,
				string message, string selectedText)
			{
				MessageID = messageId;
				VerseRef = vref;
				// The message is kept only for UnknownUseMsgText, matching CreateKey; for other
				// ids it stays null and is left out of the XML.
				if (messageId == MessageId.UnknownUseMsgText)
					Message = message;
				SelectedText = selectedText;
			}

			/// <summary>
			/// A Paratext-styled Scripture Reference e.g. "1SA 4:5-6"
			/// </summary>
			[XmlIgnore]
			public VerseRef VerseRef { get; set; }

			/// <summary>
			/// The text for use in the XML annotation
			/// </summary>
			[XmlAttribute("ref")]
			public string InternalVerseRef
			{
				// The reference is stored as text and parsed back on load, so the versification is
				// set later by ScrText.
				get => VerseRef.Text;
				set => VerseRef = new VerseRef(value);
			}

			/// <summary>
			/// The InternalID value for use in the XML annotation.
			/// </summary>
			[XmlAttribute("key")]
			public string InternalMessageID
			{
				get => MessageID.ToString();
				set => MessageID = new Enum<MessageId>(value);
			}

			/// <summary>
			/// Seleted text to be denied
			/// </summary>
			[XmlAttribute("text")]
			public string SelectedText { get; set; }

			/// <summary>
			/// Message to be denied
			/// </summary>
			[XmlAttribute("message")]
			public string Message { get; set; }

			/// <summary>
			/// The message ID
			/// </summary>
			[XmlIgnore]
			public Enum<MessageId> MessageID { get; set; }

			/// <summary>
			/// Useful to inspect while debugging
			/// </summary>
			public override string ToString()
			{
				return MessageID.ToString() + " - " + VerseRef + " - " + Message + " (" + SelectedText + ")";
			}
		}
		#endregion
	}
}
