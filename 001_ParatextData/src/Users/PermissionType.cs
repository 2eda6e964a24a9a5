namespace Paratext.Data.Users
{
	/// <summary>
	/// Kinds of project data, other than the text, whose editing can be restricted.
	/// </summary>
	public enum PermissionType
	{
		/// <summary>Biblical term renderings.</summary>
		Renderings,
		/// <summary>Spelling status of words.</summary>
		Spellings,
		/// <summary>The project's biblical terms list.</summary>
		TermsList,
		/// <summary>Project progress.</summary>
		Progress,
		/// <summary>Parallel passages.</summary>
		Passages
	}
}
