using System;
using System.Collections.Generic;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Data object used to pass information to the merger classes.
	/// </summary>
	public sealed class ProjectFileMergeData : IProjectFileMergeData
	{
		/// <summary>
		/// My file to be merged and replace on disk.
		/// </summary>
		public IProjectFileClassifier Mine { get; }

		/// <summary>
		/// Gets the parent, could be used to make the merging smarter.
		/// </summary>
		/// <value>
		/// The parent.
		/// </value>
		public IProjectFileClassifier Parent { get; }

		/// <summary>
		/// Gets their version of this file.
		/// </summary>
		/// <value>
		/// Theirs.
		/// </value>
		public IProjectFileClassifier Theirs { get; }

		/// <summary>
		/// Name to use to identify the current user
		/// </summary>
		public string MyName { get; }

		/// <summary>
		/// Name to use to identify the other user who is in conflict
		/// </summary>
		public string TheirName { get; }

		/// <summary>
		/// List to add messages to if there are problem during merge.
		/// </summary>
		/// <value>
		/// The merge messages.
		/// </value>
		public List<MergeMessage> MergeMessages { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectFileMergeData"/> class.
		/// </summary>
		/// <param name="mine">The mine.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="theirs">The theirs.</param>
		/// <param name="myName">Name of my.</param>
		/// <param name="theirName">Name of theirs.</param>
		/// <param name="mergeMessages">The merge messages.</param>
		/// <exception cref="System.ArgumentNullException">
		/// mine
		/// or
		/// parent
		/// or
		/// theirs
		/// </exception>
		public ProjectFileMergeData(ProjectFileClassifier mine, ProjectFileClassifier parent, ProjectFileClassifier theirs,
			string myName, string theirName, List<MergeMessage> mergeMessages)
		{
			// Parent must be supplied even though mergers treat empty parent text as having no
			// ancestor.
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			if (mine == null)
				throw new ArgumentNullException(nameof(mine));

			if (theirs == null)
				throw new ArgumentNullException(nameof(theirs));

			Mine = mine;
			Parent = parent;
			Theirs = theirs;
			MyName = myName;
			TheirName = theirName;
			MergeMessages = mergeMessages;
		}
	}
}
