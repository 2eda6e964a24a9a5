using System.Xml.Serialization;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// A message about a merge, stored (XML-serialized) in the summary of the merge revision.
	/// </summary>
	[XmlInclude(typeof(BookFileMergeMessage))]
	[XmlInclude(typeof(SimpleMergeMessage))]
	[XmlInclude(typeof(StudyBibleAdditionsMergeMessage))]
	public abstract class MergeMessage
	{
	}
}
