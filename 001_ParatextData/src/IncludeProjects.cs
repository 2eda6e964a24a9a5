namespace Paratext.Data
{
	/// <summary>
	/// Which projects <see cref="ScrTextCollection.ScrTexts"/> lists.
	/// </summary>
	public enum IncludeProjects
	{
		/// <summary>Projects the user can work in: not resources, and only Scripture projects.</summary>
		Limited,
		/// <summary>Every project and resource that can be read.</summary>
		AllAccessible,
		/// <summary>Projects the user may write.</summary>
		AllEditable,
		/// <summary>Every project but resources.</summary>
		NoResources
	}
}
