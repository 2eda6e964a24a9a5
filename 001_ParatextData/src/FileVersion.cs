/*
 * Reads a major.minor version from a "# version = X.Y" line in text, and orders versions by major
 * number, then minor.
 */
using System;
using System.Text.RegularExpressions;

namespace Paratext.Data
{
	public class FileVersion : IComparable<FileVersion>
	{
		#region -- Static Methods

		public static FileVersion FileVersionFromText(string text)
		{
			// Attempt to parse "# version = 1.0"
			Regex versionExpression = new Regex(@"#[ ]*version[ ]*=?[ ]*([0-9]+).([0-9]+)", RegexOptions.IgnoreCase);

			Match versionMatch = versionExpression.Match(text);
			if (versionMatch.Success == false)
			{
				// Text with no version line gives null, not a default version.
				return null;
			}

			var version = new FileVersion();
			version.MajorVer = Convert.ToInt16(versionMatch.Groups[1].Value);
			// Padding to three digits makes the minor part compare like a decimal fraction: "1.5"
			// gives 500 and "1.25" gives 250, so 1.5 sorts above 1.25.
			version.MinorVer = Convert.ToInt16(versionMatch.Groups[2].Value.PadRight(3,'0'));
			return version;
		}
		#endregion

		#region Properties

		public int MajorVer;
		public int MinorVer;

		#endregion

		/// <summary>
		/// The minor number decides only when the major numbers are equal.
		/// </summary>
		public int CompareTo(FileVersion other)
		{
			if (this.MajorVer > other.MajorVer)
			{
				return 1;
			}
			if (this.MajorVer < other.MajorVer)
			{
				return -1;
			}
			if (this.MinorVer > other.MinorVer)
			{
				return 1;
			}
			
			if (this.MinorVer < other.MinorVer)
			{
				return -1;
			}

			return 0;
		}

		public override string ToString()
		{
			return MajorVer + "." + MinorVer;
		}
	}
}
