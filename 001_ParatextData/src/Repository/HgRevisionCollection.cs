using System.Collections.Generic;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// The revisions of a project's history, fetched once and shared by the views that filter it.
	/// </summary>
	public sealed class HgRevisionCollection : List<HgRevision>
	{
	}
}
