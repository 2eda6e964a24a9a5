using System;
using System.IO;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Keeps the data of a file that could not be merged, so that it can be looked at later.
	/// </summary>
	public static class DeferredMerger
	{
		/// <summary>
		/// Writes the file's data to a new file in the project's "merge" folder (the temp folder
		/// when there is no project) and gives its path.
		/// </summary>
		public static string SaveFileDataForLater(IProjectFileClassifier file)
		{
			string folder = file.ScrText != null
				? Path.Combine(file.ScrText.Directory, "merge")
				: Path.Combine(Path.GetTempPath(), "merge");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" +
				Guid.NewGuid().ToString("N").Substring(0, 8) + ".xml");
			File.WriteAllBytes(path, file.Data ?? new byte[0]);
			return path;
		}
	}
}
