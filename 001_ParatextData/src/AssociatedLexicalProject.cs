namespace Paratext.Data
{
	/// <summary>
	/// The lexical project (of another application) a project is associated with, as written in
	/// the project settings: "ApplicationType:ProjectId".
	/// </summary>
	public sealed class AssociatedLexicalProject
	{
		/// <summary>
		/// Reads the association from its settings form "ApplicationType:ProjectId"; an empty or
		/// null string gives an association that is not valid.
		/// </summary>
		public AssociatedLexicalProject(string setting)
		{
			int colon = (setting ?? "").IndexOf(':');
			if (colon < 0)
				return;
			ApplicationType = setting.Substring(0, colon);
			ProjectId = setting.Substring(colon + 1);
		}

		/// <summary>
		/// Identifies the application (and so the lexicon plug-in) that holds the lexical project.
		/// </summary>
		public string ApplicationType { get; }

		/// <summary>
		/// Identifies the lexical project within its application.
		/// </summary>
		public string ProjectId { get; }

		/// <summary>
		/// True when both the application type and the project are given.
		/// </summary>
		public bool IsValid => !string.IsNullOrEmpty(ApplicationType) && !string.IsNullOrEmpty(ProjectId);
	}
}
