using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.Users;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// Serialized with XmlSerializer; fields marked XmlIgnore are not kept and must be set again
	/// after loading.
	/// </summary>
	public sealed class SharedRepository
	{
		public HexId SendReceiveId;

		public string ScrTextName;
		[XmlIgnore]
		public ProjectLicense License;
		[XmlIgnore]
		public Paratext7ProjectInfo P7Info;

		[XmlIgnore]
		public RepositoryType Type;
		[XmlIgnore]
		public PermissionManager SourceUsers;
		public string TipId;
		public List<string> ProjectUserNames;

		/// <summary>declared for XmlSerializer</summary>
		public SharedRepository()
		{
		}

		public SharedRepository(string scrTextName, HexId sendReceiveId, RepositoryType type, ProjectLicense license = null)
		{
			ScrTextName = scrTextName;
			SendReceiveId = sendReceiveId;
			Type = type;
			License = license;
		}

		public override string ToString()
		{
			return ScrTextName + " - (" + SendReceiveId + ")";
		}


		/// <summary>
		/// Do NOT use these to identify SR projects!  They can't differentiate between two different versions
		/// of the "Project A" from Server A and two different versions of the "Project A" from Server B.
		/// 
		/// Meanwhile, the ScrText (ScrTextCollection) paths in Settings.localParatextDataCache are
		/// [shortname][Guid] so identifying different versions of the same named project is trivial,
		/// and you have a single instance with the ScrText objects (as of August 2016).
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			var otherRepo = obj as SharedRepository;
			// Equality and the hash use only the name and SendReceiveId, so two entries for one
			// project from different servers compare equal.
			return otherRepo != null && otherRepo.ScrTextName == ScrTextName && otherRepo.SendReceiveId == SendReceiveId;
		}

		public override int GetHashCode()
		{
			// Throws if ScrTextName or SendReceiveId is null, for example on an instance built by
			// the parameterless constructor and not yet filled.
			return (SendReceiveId.GetHashCode() ^ ScrTextName.GetHashCode());
		}
	}
}
