/*
 * Holds checking status records that are serialized to XML under a CheckingStatuses root, one
 * CheckingStatus element per record. It also defines the CheckType values that name each basic
 * check. A lookup scans the list for the first record whose book name and check string both match.
 * Storing a record through PutCheckingStatus first removes that match, so it leaves one record per
 * book and check pair, with the newest at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using JetBrains.Annotations;
using PtxUtils;

namespace Paratext.Data.Checking
{
	#region CheckingStatusData class
	/// <summary>
	/// Wrapper for CheckingStatus[] used for XML serialization
	/// </summary>
	[UsedImplicitly]
	[XmlRoot("CheckingStatuses")]
	public class CheckingStatusData
	{
		#region Public and internal members
		/// <summary>
		/// This is a public field so XML serialization can fill it, and each element becomes one
		/// list entry in file order.
		/// </summary>
		[XmlElement("CheckingStatus")]
		public List<CheckingStatus> Records = new List<CheckingStatus>();

		/// <summary>
		/// Enumerates all CheckingStatus in the collection.
		/// </summary>
		internal IEnumerable<CheckingStatus> AllCheckingStatuses => Records;

		/// <summary>
		/// Gets the checking status for a given bookName and check
		/// </summary>
		internal CheckingStatus GetCheckingStatus
			(string bookName,
			 string check)
		{
			// This is a linear scan using ordinal, case-sensitive string equality, and it returns
			// null when no record matches both values.
			return Records.FirstOrDefault(record => record.BookName == bookName &&
				record.Check == check);
		}

		/// <summary>
		/// Puts the checking status into the CheckingStatusData collection.
		/// </summary>
		/// <param name='checkingStatus'>CheckingStatus.</param>
		internal void PutCheckingStatus(CheckingStatus checkingStatus)
		{
			// The match is looked up on the incoming record's own book name and check.
			var rec = GetCheckingStatus(checkingStatus.BookName, checkingStatus.Check);
			// Removing the old record before adding the new one stops duplicates. Because the
			// replacement is appended, updating a record moves it to the end of the list.
			if (rec != null)
				Records.Remove(rec);
			Records.Add(checkingStatus);
		}

		#endregion
	}

	/// <summary>
	/// Provide unique values to identify each kind of basic check.
	/// </summary>
	public sealed class CheckType : EnumType
	{
		/// <summary>
		/// None wraps null, so unlike the other values it carries no name string.
		/// </summary>
		public static readonly Enum<CheckType> None = new Enum<CheckType>(null);
		public static readonly Enum<CheckType> Character = new Enum<CheckType>("Character");
		public static readonly Enum<CheckType> ChapterVerse = new Enum<CheckType>("ChapterVerse");
		public static readonly Enum<CheckType> Marker = new Enum<CheckType>("Marker");
		public static readonly Enum<CheckType> RepeatedWord = new Enum<CheckType>("RepeatedWord");
		public static readonly Enum<CheckType> MatchedPairs = new Enum<CheckType>("MatchedPairs");
		public static readonly Enum<CheckType> Numbers = new Enum<CheckType>("Numbers");
		public static readonly Enum<CheckType> Quotation = new Enum<CheckType>("Quotation");
		public static readonly Enum<CheckType> Punctuation = new Enum<CheckType>("Punctuation");
		public static readonly Enum<CheckType> Capitalization = new Enum<CheckType>("Capitalization");
		/// <summary>
		/// The name string stored here differs from the field name, so any code that matches on the
		/// name text must use this exact spelling.
		/// </summary>
		public static readonly Enum<CheckType> MixedCapitalization = new Enum<CheckType>("MixexCapitalization");
		public static readonly Enum<CheckType> SentenceFinalCapitalization = new Enum<CheckType>("SentenceFinalCapitalization");
		public static readonly Enum<CheckType> StylesCapitalization = new Enum<CheckType>("StylesCapitalization");
		public static readonly Enum<CheckType> Reference = new Enum<CheckType>("Reference");
		public static readonly Enum<CheckType> QuotationTypes = new Enum<CheckType>("QuotationTypes");
		public static readonly Enum<CheckType> Schema = new Enum<CheckType>("Schema");
		public static readonly Enum<CheckType> QuotedText = new Enum<CheckType>("QuotedText");
		public static readonly Enum<CheckType> ParagraphFinalPunctuation = new Enum<CheckType>("ParagraphFinalPunctuation");
	}
	#endregion
}
