namespace Paratext.Data.Repository
{
	/// <summary>
	/// The kind of shared repository a project is sent to and received from.
	/// </summary>
	public enum RepositoryType
	{
		/// <summary>A repository of the older (version 7) kind, which keeps its checked state when inactive.</summary>
		Paratext7,
		/// <summary>A repository of the current kind.</summary>
		Paratext8
	}
}
