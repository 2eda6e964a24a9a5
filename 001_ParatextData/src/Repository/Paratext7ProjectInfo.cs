namespace Paratext.Data.Repository
{
	/// <summary>
	/// Information kept with a repository of the older (version 7) kind about its project.
	/// </summary>
	public sealed class Paratext7ProjectInfo
	{
	}
}
