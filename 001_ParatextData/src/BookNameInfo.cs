/*
 * Holds the names for one Bible book and maps them to and from XML attributes. Setting BookCode
 * also sets BookNum, so BookNum is never read from or written to the XML. The *Set properties test
 * whether each name has real content. GetNameForSource picks one of the six name fields according
 * to a project setting.
 */
using System;
using SIL.PlatformUtilities;
using SIL.Scripture;

namespace Paratext.Data
{
	#region BookNameInfo Class
	/// ****************************************************************
	/// <summary>
	/// Information for each known Bible book
	/// </summary>
	/// ****************************************************************
	public sealed class BookNameInfo
	{
		/// <summary>
		/// Backing field for BookCode. The BookCode setter keeps it in step with BookNum.
		/// </summary>
		private string bookCode;

		#region Constructors

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor. Properties left unset stay null.
		/// </summary>
		public BookNameInfo()
		{
		}

		public BookNameInfo(string code, string abbr, string shortName, string longName)
		{
			// Assigning through the property, not the field, is what derives BookNum from the
			// code.
			BookCode = code;
			Abbreviation = abbr;
			ShortName = shortName;
			LongName = longName;
		}

		#endregion

		#region Serialized properties
		[System.Xml.Serialization.XmlAttribute("code")]
		public string BookCode
		{
			get { return bookCode; }
			set
			{
				// BookNum is worked out here because it is not serialized. When the "code"
				// attribute is read back, this setter restores the number too; for example, "GEN"
				// gives 1.
				BookNum = Canon.BookIdToNumber(value);
				bookCode = value;
			}
		}

		#endregion

		#region Other public fields, properties, and functions
		/// ------------------------------------------------------------------------------------
		/// <summary>Attributes not to be serialized (BackTranslators.XML only supports 127 books)</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public int BookNum { get; private set; }

		[System.Xml.Serialization.XmlAttribute("abbr")]
		public string Abbreviation { get; set; }

		[System.Xml.Serialization.XmlAttribute("short")]
		public string ShortName { get; set; }

		[System.Xml.Serialization.XmlAttribute("long")]
		public string LongName { get; set; }

		/// <summary>
		/// The LWC names are stored under their own attributes. AnyNameSet does not consider them.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("abbrlwc")]
		public string AbbreviationLWC { get; set; }

		[System.Xml.Serialization.XmlAttribute("shortlwc")]
		public string ShortNameLWC { get; set; }

		[System.Xml.Serialization.XmlAttribute("longlwc")]
		public string LongNameLWC { get; set; }

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether any name is set (abbreviation / short / long)</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public bool AnyNameSet
		{
			// True when at least one of the abbreviation, short or long names holds text. Only the
			// LWC names being filled still gives false.
			get { return AbbreviationSet || ShortNameSet || LongNameSet; }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether the abbreviation name is set</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public bool AbbreviationSet
		{
			// A null, empty or whitespace-only abbreviation counts as not set.
			get { return !string.IsNullOrWhiteSpace(Abbreviation); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether the short name is set</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore]
		public bool ShortNameSet
		{
			// A short name counts as set only when it is non-null and its trimmed text differs
			// from the name CanonX.BookIdToName returns for this code. Unlike the other checks,
			// this is a comparison, not a whitespace test, so a short name equal to that returned
			// name counts as unset.
			get { return ShortName != null && CanonX.BookIdToName(BookCode) != ShortName.Trim(); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether the long name is set</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public bool LongNameSet
		{
			// A long name made only of whitespace counts as not set.
			get { return !string.IsNullOrWhiteSpace(LongName); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether the abbreviation LWC is set</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public bool AbbreviationLWCSet
		{
			get { return !String.IsNullOrWhiteSpace(AbbreviationLWC); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether the short name LWC is set</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public bool ShortNameLWCSet
		{
			get { return !String.IsNullOrWhiteSpace(ShortNameLWC); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Determines whether the long name LCW is set</summary>
		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore()]
		public bool LongNameLWCSet
		{
			get { return !String.IsNullOrWhiteSpace(LongNameLWC); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>Get the name according to a setting</summary>
		/// ------------------------------------------------------------------------------------
		public string GetNameForSource(ProjectSettingsAccess.BookNameSource nameSource)
		{
			// A named case returns its field as stored, so it may be null or whitespace. Only a
			// value outside the six cases gives String.Empty.
			switch (nameSource)
			{
				case ProjectSettingsAccess.BookNameSource.Abbreviation:
					return Abbreviation;
				case ProjectSettingsAccess.BookNameSource.ShortName:
					return ShortName;
				case ProjectSettingsAccess.BookNameSource.LongName:
					return LongName;
				case ProjectSettingsAccess.BookNameSource.AbbreviationLWC:
					return AbbreviationLWC;
				case ProjectSettingsAccess.BookNameSource.ShortNameLWC:
					return ShortNameLWC;
				case ProjectSettingsAccess.BookNameSource.LongNameLWC:
					return LongNameLWC;
				default:
					return String.Empty;
			}
		}
		#endregion
	}
	#endregion
}
