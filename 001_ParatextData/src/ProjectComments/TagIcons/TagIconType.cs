namespace Paratext.Data.ProjectComments.TagIcons
{
	/// <summary>
	/// How a note's tag icon is drawn.
	/// </summary>
	public enum TagIconType
	{
		/// <summary>The thread is resolved.</summary>
		Resolved,
		/// <summary>In full colour: assigned to the current user, the team or no one.</summary>
		Color,
		/// <summary>Grayed: assigned to someone else.</summary>
		Grayed
	}
}
