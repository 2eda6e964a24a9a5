namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// Whether the current user has read every comment of a thread.
	/// </summary>
	public enum TagReadStatus
	{
		/// <summary>All comments read.</summary>
		Read,
		/// <summary>At least one comment not read.</summary>
		Unread
	}
}
