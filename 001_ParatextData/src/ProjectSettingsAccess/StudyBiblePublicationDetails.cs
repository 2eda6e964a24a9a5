using NetLoc;
using System;

namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// Generate info describing a study Bble publication
	/// </summary>
	public class StudyBiblePublicationDetails
	{
		/// <summary>Short name of additions project</summary>
		public readonly string AdditionsName;
		/// <summary>Zone-preserved modification date of additions project</summary>
		public readonly DateTimeOffset LastAdditionsUpdate;

		/// <summary>Short name of base project</summary>
		public readonly string BaseProjectName;
		/// <summary>Zone-preserved modification date of base project</summary>
		public readonly DateTimeOffset LastBaseUpdate;

		/// <summary>Constructor</summary>
		public StudyBiblePublicationDetails(string additionsName, DateTimeOffset lastAdditionsUpdate, string baseName, DateTimeOffset lastBaseUpdate)
		{
			AdditionsName = additionsName;
			LastAdditionsUpdate = lastAdditionsUpdate;
			BaseProjectName = baseName;
			LastBaseUpdate = lastBaseUpdate;
		}

		/// <summary>Parse them back out</summary>
		public static StudyBiblePublicationDetails FromStr(string settingStr)
		{
			// Null is returned for any malformed input rather than throwing, so callers must
			// handle a missing result.
			if (string.IsNullOrEmpty(settingStr))
				return null;
			var parts = settingStr.Split('|');
			if (parts.Length != 4)
				return null;
			// Stored values are UTC ticks; a non-numeric tick field rejects the whole setting.
			if (!long.TryParse(parts[1], out var lastAdditionsUpdate) || !long.TryParse(parts[3], out var lastBaseUpdate))
				return null;
			// Rebuilt with zero offset, so the original zone is lost and only the instant survives
			// a round trip.
			return new StudyBiblePublicationDetails(parts[0],
				new System.DateTimeOffset(lastAdditionsUpdate, TimeSpan.Zero),
				parts[2],
				new System.DateTimeOffset(lastBaseUpdate, TimeSpan.Zero));
		}

		/// <summary>Generate the string to store in settings</summary>
		public string ToSettingStr()
		{
			// Names containing '|' would break FromStr's four-part split.
			return string.Format("{0}|{1}|{2}|{3}", AdditionsName, LastAdditionsUpdate.UtcTicks, BaseProjectName, LastBaseUpdate.UtcTicks);
		}

		/// <summary>Generate a string, including timestamps, describing the additions and base projects</summary>
		public string ToTooltip()
		{
			string baseFormat = Localizer.Str("StudyBiblePublicationDetails_1", "Base Project: {0} (Last revised: {1})");
			// Times are shown in the local zone of the machine building the tooltip.
			string baseLine = string.Format(baseFormat, BaseProjectName, LastBaseUpdate.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
			string additionsFormat = Localizer.Str("StudyBiblePublicationDetails_2", "Additions Project: {0} (Last revised: {1})");
			string additionsLine = string.Format(additionsFormat, AdditionsName, LastAdditionsUpdate.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));

			// Leading and trailing newlines let the text be appended to an existing tooltip.
			return "\n" + baseLine + "\n" + additionsLine + "\n";
		}
	}
}
