namespace Paratext.Data.Users
{
	/// <summary>
	/// A user's role on a project; a lower value takes precedence over a higher one.
	/// </summary>
	public enum UserRoles
	{
		/// <summary>Manages users and may edit every book.</summary>
		Administrator,
		/// <summary>May edit the books and chapters granted.</summary>
		TeamMember,
		/// <summary>Reads and writes notes; never edits the text.</summary>
		Consultant,
		/// <summary>Reads only.</summary>
		Observer,
		/// <summary>No role on the project.</summary>
		None
	}
}
