using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// The revisions Mercurial prints through the revision style file, read as one XML list.
	/// </summary>
	[XmlRoot("HgRevisionList")]
	public sealed class HgRevisionList : List<HgRevision>
	{
	}
}
