using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// The contents of ParatextVersionForUsers.xml: the program version each user last used on
	/// each machine.
	/// </summary>
	[XmlRoot("ParatextVersionForUsers")]
	public class ParatextVersionForUserList : List<ParatextVersionForUser>
	{
	}
}
