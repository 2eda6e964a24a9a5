using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.Users;
using PtxUtils;

namespace Paratext.Data.Feedback
{
	/// <summary>
	/// Responsible for keeping track of when users like or dislike a feature. This file is a list of
	/// assessment entries. Each feature one likes or dislikes gets an assessment entry.
	/// </summary>
	public class UserAssessmentManager : PersistedParatextFile
	{
		public static readonly string fileName = "UserAssessments_" + RegistrationInfo.DefaultUser.Name + ".xml";

		Assessments userAssessments;

		UserAssessmentManager() : base(fileName)
		{
			Reload();
		}

		public static UserAssessmentManager Get()
		{
			return FromCache(fileName, fn => new UserAssessmentManager());
		}

		protected override void ReadFromDisk()
		{
			userAssessments = ReadXmlFile<Assessments>(fileFullPath) ?? new Assessments();
		}

		protected override void WriteToDisk()
		{
			Memento.SetXml(userAssessments, fileFullPath);
		}

		/// <summary>
		/// Sets assesment of a feature.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="like"></param>
		public void SetAssessment(string key, bool? like)
		{
			using (UpdateLock(true))
			{
				if (!like.HasValue)
				{
					userAssessments.List.Remove(key);
					return;
				}

				userAssessments.List[key] = like.Value;
			}
		}

		/// <summary>
		/// Gets assesment of a feature.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool? GetAssessment(string key)
		{
			bool assessment;
			if (userAssessments.List.TryGetValue(key, out assessment))
			{
				return assessment;
			}

			return null;
		}

		public class Assessments
		{
			[XmlElement("Assessment")]
			public Assessment[] ListInternal
			{
				get
				{
					return List?.Select(kvp => new Assessment(kvp.Key, kvp.Value)).ToArray();
				}
				set
				{
					List = value.ToDictionary(a => a.Key, a => a.Like);
				}
			}
			[XmlIgnore]
			public Dictionary<string, bool> List = new Dictionary<string, bool>();
		}

		public class Assessment
		{
			[XmlAttribute("id")]
			public string Key;

			[XmlAttribute("like")]
			public bool Like;

			Assessment()
			{
			}

			/// <param name="key">Identifier of the feature</param>
			/// <param name="like">True if user likes this, false if user dislikes this</param>
			public Assessment(string key, bool like)
			{
				Key = key;
				Like = like;
			}
		}
	}
}
