namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// Which of a book's names is meant.
	/// </summary>
	public enum BookNameSource
	{
		/// <summary>The abbreviation (attribute abbr of BookNames.xml).</summary>
		Abbreviation,
		/// <summary>The short name (attribute short of BookNames.xml).</summary>
		ShortName,
		/// <summary>The long name (attribute long of BookNames.xml).</summary>
		LongName
	}
}
