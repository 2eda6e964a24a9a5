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

		/// <summary>
		/// The oldest version that reads this library's data (the version a plan needs when it uses
		/// nothing newer).
		/// </summary>
		public static readonly Version MinSupportedParatextDataVersion = new Version(9, 0);

		/// <summary>The first version whose plans let a stage's first task wait for the previous stage.</summary>
		public static readonly Version MinParatextVersionSupportingFirstTaskDependingOnPreviousStage = new Version(9, 1);

		/// <summary>The first version whose plans let a task wait for a stage chapter by chapter.</summary>
		public static readonly Version MinParatextVersionSupportingStageByChapter = new Version(9, 2);

		/// <summary>A version later than any so far, for data this library does not know.</summary>
		public static readonly Version FutureParatextVersion = new Version(99, 0);
	}
}
