namespace Paratext.Data.Users
{
	/// <summary>
	/// Which edit rights are meant: those an administrator gave, those the program gave for a
	/// task, or both together.
	/// </summary>
	public enum PermissionSet
	{
		/// <summary>Rights given by an administrator.</summary>
		Manual,
		/// <summary>Rights given by the program (e.g. to accept a note's change).</summary>
		Automatic,
		/// <summary>Manual and automatic rights together.</summary>
		Merged
	}
}
