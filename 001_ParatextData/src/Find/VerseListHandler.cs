namespace Paratext.Data.Find
{
	/// <summary>
	/// Describes the lookup that made a verse list.
	/// </summary>
	public interface VerseListHandler
	{
		/// <summary>Header with the time the list was made.</summary>
		string LongHeader { get; }

		/// <summary>Header without the time.</summary>
		string ShortHeader { get; }

		/// <summary>Tooltip of the header, or null for none.</summary>
		string HeaderTooltip { get; }

		/// <summary>Kind of list.</summary>
		VerseListType Type { get; }

		/// <summary>Parameter of the lookup.</summary>
		string Parameter { get; }

		/// <summary>Whether the list can be made again.</summary>
		bool SupportsReload { get; }
	}
}
