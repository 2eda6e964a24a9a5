using System.IO;

namespace PtxUtils.Files
{
	/// <summary>
	/// Extension methods on folder paths.
	/// </summary>
	public static class DirectoryExtensions
	{
		/// <summary>
		/// Full paths of the files in the folder whose names match the pattern (e.g. "*.xml");
		/// none when the folder doesn't exist.
		/// </summary>
		public static string[] GetFiles(this string directory, string searchPattern)
		{
			return Directory.Exists(directory) ? Directory.GetFiles(directory, searchPattern) : new string[0];
		}
	}
}
