using System.IO;

namespace Paratext.Data.DBLServices
{
	/// <summary>
	/// Gives the table of metadata keys (CSV: entrytype,typeversion,key,name,xpath,sort,important,xhtml,required).
	/// </summary>
	public interface IMetadataKeysCsvProvider
	{
		/// <summary>
		/// A new stream of the table's text, read from the start; the caller disposes it.
		/// </summary>
		Stream MetadataKeysCsv { get; }
	}
}
