using System;
using System.IO;

namespace Paratext.Data
{
	/// <summary>
	/// Where the library and its data live.
	/// </summary>
	public static class ParatextInfo
	{
		/// <summary>
		/// The folder of the library and the data files shipped with it.
		/// </summary>
		public static string BaseFolder => AppContext.BaseDirectory;

		/// <summary>
		/// The folder for the user's own application data.
		/// </summary>
		public static string AppDataFolder => Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Paratext");
	}
}
