using System.Collections.Generic;
using System.IO;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// Holds one thread's read state: either a count of leading comments read (old form) or a list
	/// of per-comment ids (new form); any id switches every check to the new form.
	/// </summary>
	internal class ThreadStatusDetails
	{
		List<long> readComments;
		int readCount;
		internal ThreadStatusDetails()
		{
			readComments = new List<long>();
		}

		internal void AddEntry(long value)
		{
			// all ids are greater than 1000, comment indexes < 1000
			if (value < 1000)
			{
				// A later small value overwrites the earlier count rather than adding to it.
				readCount = (int) value;
			}
			else
			{
				readComments.Add(value);
			}
		}

		internal bool IsCommentRead(CommentThread thread, Comment comment)
		{
			if (readComments.Count > 0)
			{
				// This is the newer form of the ProjectComments.stamps file, where we id the specific comments that were viewed.
				return readComments.Contains(comment.DateTime.Ticks + comment.VersionNumber);
			}
			// older form: only a comment count.
			var index = thread.Comments.IndexOf(comment);
			// Old form treats the first readCount comments as read, so readCount 3 covers indexes
			// 0 to 2.
			return index >= 0 && index < readCount;
		}

		// RETURNS: True if this is new
		internal bool Add(Comment comment)
		{

			// Duplicate ids are not stored twice, so each is written only once.
			if (readComments.Contains(comment.DateTime.Ticks + comment.VersionNumber))
				return false;
			readComments.Add(comment.DateTime.Ticks + comment.VersionNumber);
			return true;
		}

		internal void WriteToFile(StreamWriter sw, string threadId)
		{
			if (readComments.Count > 0)
			{
				// newer format -- id each comment read in thread
				foreach (long value in readComments)
					sw.WriteLine (threadId + " " + value);
			}
			else
			{
				// old format -- just a comment count -- id thread followed by count read
				sw.WriteLine (threadId + " " + readCount);
			}
		}

		internal bool IsThreadRead (CommentThread thread)
		{
			if (readComments.Count > 0)
			{
				foreach (var comment in thread.Comments)
				{
					if (!readComments.Contains(comment.DateTime.Ticks + comment.VersionNumber))
						return false;
				}
				return true;
			}
			// An empty id list always falls back to the count, even after ids were expected.
			return readCount >= thread.ReadStatusCommentCount;
		}
	}
}
