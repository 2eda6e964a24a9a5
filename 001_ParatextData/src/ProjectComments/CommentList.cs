using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// This class acts as a marker.  At one point we actually did have more things in this class,
	/// but at some point we removed those extra things.  Keeping this class around to meet the
	/// guidelines that were set to allow for these saved files to be parsable in the future.
	/// (This is also used for the deletion information saving, to identify the thread.)
	/// </summary>
	[XmlRoot("CommentList")]
	public class CommentList : List<Comment>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public CommentList() : base()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public CommentList(IEnumerable<Comment> comments) : base(comments)
		{
		}
	}
}
