using Paratext.Data.ProjectComments;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// What a project's note store offers to code that copies notes into it.
	/// </summary>
	public interface ICommentManager
	{
		/// <summary>Adds a comment; it is kept on disk by Save.</summary>
		void AddComment(Comment comment);

		/// <summary>The thread with this id, or null.</summary>
		CommentThread FindThread(string threadId);

		/// <summary>Writes the current user's comments.</summary>
		void Save(bool notify = true);
	}
}
