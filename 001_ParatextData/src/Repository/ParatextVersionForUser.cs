using System.Xml.Serialization;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// The program version a user last used on a machine.
	/// </summary>
	public class ParatextVersionForUser
	{
		/// <summary>The user.</summary>
		[XmlAttribute]
		public string UserName;

		/// <summary>The machine.</summary>
		[XmlAttribute]
		public string MachineName;

		/// <summary>The version number of the program.</summary>
		[XmlAttribute]
		public int VersionNbr;

		/// <summary>The latest test release the user was told of.</summary>
		[XmlAttribute]
		public string LatestTestRelease;

		/// <summary>The latest production release the user was told of.</summary>
		[XmlAttribute]
		public string LatestProductionRelease;
	}
}
