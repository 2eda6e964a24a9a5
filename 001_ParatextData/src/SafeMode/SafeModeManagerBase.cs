using System.Collections.Generic;
using System.IO;
using System.Linq;
using PtxUtils;
using Paratext.Data.Users;

namespace Paratext.Data.SafeMode
{
	/// <summary>
	/// Abstract class defining behavior for reading and writing structures to keep track of Safe Mode settings.
	/// </summary>
	public abstract class SafeModeManagerBase : PersistedParatextFile
	{
		/// <summary>
		/// Directory to save the XML configuration
		/// </summary>
		public const string safeModeDirName = "SimplifiedUi";

		/// <summary>
		/// Path of the default settings item within the XML
		/// </summary>
		protected const string defaultSettingsItemPath = "Default";

		/// <summary>
		/// Identifies a file as a User file for Simplified Data file access
		/// </summary>
		protected const string safeModeUserFilePrefix = "SimplifiedUi_";

		/// <summary>
		/// Constructor for Read (local)
		/// </summary>
		public SafeModeManagerBase(string relFilePath) : base(relFilePath) { }

		/// <summary>
		/// Constructor for Write or Read (project)
		/// </summary>
		public SafeModeManagerBase(string fileFullPath, WriteScope writeScope) : base(fileFullPath, writeScope) { }

		/// <summary>
		/// Returns the safe mode menu files that should be sent to an admin by the given user,
		/// i.e. all safe mode user files except the given user's own file.
		/// </summary>
		public static IEnumerable<string> GetSimplifiedMenusToBeSent(ParatextUser user)
		{
			var myFile = GetFileNameForUser(user.Name);
			// Contains is a substring test on the full path; as the name holds the prefix, only this
			// user's file is excluded: with user "Ann", "SimplifiedUi_JoAnn.xml" is kept.
			return GetAllFiles().Where(file => !file.Contains(myFile));
		}

		/// <summary>
		/// Get all safe mode user files in the settings directory
		/// </summary>
		public static IEnumerable<string> GetAllFiles()
		{
			var dir = Path.Combine(ScrTextCollection.SettingsDirectory, safeModeDirName);
			// A missing folder yields an empty sequence rather than letting the listing call run
			// on a path that does not exist.
			if (!Directory.Exists(dir))
				return Enumerable.Empty<string>();
			return PtxUtils.Files.DirectoryExtensions.GetFiles(dir, safeModeUserFilePrefix + "*.xml");
		}

		/// <summary>
		/// Return the local file name for a given file name.
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public static string GetFileNameForUser(string userName)
		{
			// For "Ann" this gives "SimplifiedUi_Ann.xml", which matches the "SimplifiedUi_*.xml"
			// pattern used when listing files.
			return safeModeUserFilePrefix + userName + ".xml";
		}
	}
}
