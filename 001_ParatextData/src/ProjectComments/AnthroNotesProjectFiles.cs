using System.IO;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// Anthropological Notes related files and directories
	/// </summary>
	public static class AnthroNotesProjectFiles
	{
		/// <summary>
		/// The project directory for all anthropological note related files.
		/// </summary>
		public const string anthroNoteFilesDirName = "AnthroNoteFiles";

		/// <summary>
		/// The name of the file the user has to save contents of their style sheet to in their project directory
		/// </summary>
		public const string anthroNoteCssFileName = "AnthroNotes.css";

		/// <summary>
		/// The name of the file the user has to save contents of their JavaScript to in their project directory
		/// </summary>
		public const string anthroNoteJavaScriptFileName = "AnthroNotes.js";

		/// <summary>
		/// Returns the relative path of an anthropological note related file in a project
		/// </summary>
		public static string GetAnthroNoteRelPath(string fileName)
		{
			// Gives a path relative to the project, e.g. "AnthroNoteFiles" joined with
			// "AnthroNotes.css".
			return Path.Combine(anthroNoteFilesDirName, fileName);
		}
	}
}
