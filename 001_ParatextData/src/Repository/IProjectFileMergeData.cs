using System.Collections.Generic;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// The three versions of a file being merged, with the names of the two users and the list
	/// that gathers the messages of the merge.
	/// </summary>
	public interface IProjectFileMergeData
	{
		/// <summary>
		/// My version; the merge result is written into it.
		/// </summary>
		IProjectFileClassifier Mine { get; }

		/// <summary>
		/// The common ancestor of both versions.
		/// </summary>
		IProjectFileClassifier Parent { get; }

		/// <summary>
		/// Their version.
		/// </summary>
		IProjectFileClassifier Theirs { get; }

		/// <summary>
		/// Name of the current user.
		/// </summary>
		string MyName { get; }

		/// <summary>
		/// Name of the other user.
		/// </summary>
		string TheirName { get; }

		/// <summary>
		/// Messages of the merge (stored with the revision).
		/// </summary>
		List<MergeMessage> MergeMessages { get; }
	}
}
