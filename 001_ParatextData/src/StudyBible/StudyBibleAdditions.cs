using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// The content of a study-bible additions project's StudyBibleAdditions.xml (or of one book's
	/// file of it in a repository): its additions.
	/// </summary>
	[XmlRoot("StudyBibleAdditions")]
	public class StudyBibleAdditions
	{
		/// <summary>The additions.</summary>
		[XmlElement("UsfmModify")]
		public List<UsfmModify> UsfmModifyList = new List<UsfmModify>();
	}
}
