namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// The thread values a comment may set and later comments may change.
	/// </summary>
	public enum CommentElementType
	{
		/// <summary>The user the thread is assigned to.</summary>
		AssignedUser,
		/// <summary>The user a reply goes to.</summary>
		ReplyToUser,
		/// <summary>The shared (review) status of the thread.</summary>
		SharedStatus
	}
}
