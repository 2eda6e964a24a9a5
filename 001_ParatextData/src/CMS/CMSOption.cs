using System;
using SIL.Scripture;

namespace Paratext.Data.CMS
{
	public sealed class CMSOption
	{
		public const string nullValue = "NullValue";
		public const string yesValue = "Yes";
		public const string noValue = "No";

		public readonly string Name;
		public string LocalizedName;
		public string LocalizedDescription;
		public string DefaultValue;
		public bool Hide;
		public bool ListAllTexts;
		public bool AllowAutoCorrect;

		public CMSOption(string name)
		{
			Name = name;
		}

		public CMSOption(string name, string localizedName, string localizedDescription, string defaultValue)
		{
			Name = name;
			LocalizedName = localizedName;
			LocalizedDescription = localizedDescription;
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Gets whether this option has a default Yes or No value.
		/// </summary>
		public bool IsYesNo
		{
			// Only an exact, case-sensitive "Yes" or "No" default counts; a null default gives
			// false.
			get { return DefaultValue == yesValue || DefaultValue == noValue; }
		}

		/// <summary>
		/// Returns whether this option is used to store errors in settings.xml
		/// </summary>
		private bool IsErrorStorage
		{
			// Case-insensitive prefix test; names shorter than four characters are never error
			// storage, which also keeps Substring from throwing.
			get { return Name.Length >= 4 && Name.Substring(0, 4).Equals("err_", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// Gets the setting this option represents in the specified settings document.
		/// </summary>
		/// <remarks>Removes surrounding whitespace</remarks>
		public string GetValue(ScrText sText)
		{
			string value = sText.Settings.GetSetting(Name, "").Trim();
			// The "NullValue" marker means an explicitly empty value and yields an empty string,
			// not the default.
			if (value == nullValue)
				return string.Empty;
			// Blank values and error-storage options fall through to DefaultValue, so an err_
			// option never returns its stored text.
			if (value != string.Empty && !IsErrorStorage)
				return value;
			return DefaultValue;
		}
	}
}
