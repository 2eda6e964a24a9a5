using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Paratext.Data.Archiving;
using PtxUtils;
using PtxUtils.Zip;
using SIL.Extensions;

namespace Paratext.Data.ProjectFileAccess
{
    /// <summary>
    /// A zipped file to access files from.
    /// </summary>
    public abstract class ZippedProjectFileManagerBase : ProjectFileManager
    {
        /// <summary>
        /// DBL metadata folder in DBL archives.
        /// </summary>
        public const string DBLFolderName = ".dbl";

        /// <summary>
        /// The extension of a resource zip file.
        /// </summary>
        private const string resourceFileExtension = ".p8z";

        /// <summary>
        /// The resource file, a zip archive.
        /// </summary>
        [NotNull]
        protected ZipFile zipFile;

        /// <summary>
        /// DBL v1 resources are zipped but not encrypted, whereas v2 resources are encrypted.
        /// </summary>
        private readonly bool zipRequiresPassword;

        /// <summary>
        /// Whether we opened an existing file or created one, which affects whether it
        /// is closed when this object is disposed.
        /// </summary>
        private readonly bool createdZipFile;

        /// <summary>
        /// Holds the parsed settings in the <see cref="DBLFolderName"/>.
        /// </summary>
        [NotNull]
        private readonly DBLSettings dblSettings;

        /// <summary>
        /// Creates a ZippedProjectFileManagerBase to read from an existing zip file with the 
        /// specified full path or, if no such file exists, create a new empty zip file
        /// at that path.
        /// </summary>
        /// <param name="projectName">Name of the project, which determines the path to look for the resource file</param>
        /// <param name="loadDblSettings">true to load the DBL settings</param>
        /// <param name="passwordProvider">The password provider, or null if none should be used</param>
        /// <param name="fullPath">The full path to the file or null</param>
        /// <param name="isDictionary">true if this is a dictionary, only used when <paramref name="fullPath"/> is null</param>
        protected ZippedProjectFileManagerBase(string projectName,
            bool loadDblSettings, [CanBeNull] IZippedResourcePasswordProvider passwordProvider, string fullPath = null,
            bool isDictionary = false)
            : this(CreateZipFile(projectName, fullPath, isDictionary), loadDblSettings, projectName, passwordProvider)
        {
            // Only this constructor opens the zip itself, so only then does Dispose close it; the
            // chained constructor sets false first and this overrides it.
            createdZipFile = true;
        }

        /// <summary>
        /// Creates a ZippedProjectFileManagerBase to read from the zip file with the 
        /// specified full path.
        /// </summary>
        /// <param name="zipFile">zip file to read from and assume ownership of</param>
        /// <param name="loadDblSettings">true to load the DBL settings</param>
        /// <param name="projectName">Name of the project</param>
        /// <param name="passwordProvider">Password provider that can supply the password for this file</param>
        protected ZippedProjectFileManagerBase(ZipFile zipFile, bool loadDblSettings, string projectName, 
            [CanBeNull] IZippedResourcePasswordProvider passwordProvider) 
            : base(null, projectName)
        {
            this.zipFile = zipFile;
            // A password provider marks the archive as encrypted, which turns on the per-entry
            // encryption check in GetEntry.
            zipRequiresPassword = passwordProvider != null;
            createdZipFile = false;

            // The password must be set before DBLSettings below reads any entry.
            if (passwordProvider != null)
                zipFile.Password = passwordProvider.GetPassword();

            if (loadDblSettings)
            {
                // Without loadDblSettings the field stays null despite the NotNull marker on
                // DBLResourceSettings.
                dblSettings = new DBLSettings(this);
            }
        }

        /// <summary>
        /// Gets the DBL settings as derived from the <see cref="DBLFolderName"/>.
        /// Presence is verified with the interface code using <see cref="DBLSettings.HasDBLSettings"/>
        /// </summary>
        [NotNull]
        public DBLSettings DBLResourceSettings
        {
            get { return dblSettings; }
        }

        public override void Dispose()
        {
            // Only close the zip file if it was opened or created by this object.
            if (createdZipFile)
            {
                // We were given ownership of a zipFile we created ourselves, so close it.
                zipFile.Close();
                // A zip passed in by the caller is left open, since the caller still owns it.
                zipFile = null;
            }

            GC.SuppressFinalize(this);
        }

        #region ProjectFileManager implementation

        /// <summary>
        /// All resource files are read-only.
        /// </summary>
        public override bool IsWritable
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the last-modified time of the file <paramref name="relFilePath"/>
        /// </summary>
        public sealed override DateTime GetLastWriteTime(string relFilePath)
        {
            return GetEntry(relFilePath, true).DateTime;
        }

        /// <summary>
        /// Returns true iff a file exists at the given relative path within the resource.
        /// </summary>
        public sealed override bool Exists(string relFilePath)
        {
            // Zip entry names use forward slashes, so Windows separators are converted before
            // lookup; the match ignores case.
            relFilePath = relFilePath.Replace('\\', '/');
            return zipFile.FindEntry(relFilePath, true) >= 0;
        }

		/// <summary>
		/// Returns an enumerator of all project files matching the given search pattern
		/// </summary>
		public sealed override IEnumerable<string> ProjectFiles(string searchPattern, string relDirPath = null)
        {
            var regex = ConvertPatternToRegex(searchPattern);

            foreach (ZipEntry e in zipFile)
            {
                // GetDirectoryName returns the platform separator, so on Windows a nested path no
                // longer matches relDirPath written with forward slashes.
                string relativeDir = Path.GetDirectoryName(e.Name);
				// Root entries give an empty directory, mapped to null so they match the default
				// relDirPath.
				if (relativeDir == "")
					relativeDir = null;
                if (relativeDir == relDirPath)
				{
					string fileName = Path.GetFileName(e.Name);
					// Folder entries end in a separator and have an empty file name, so they are
					// skipped.
					if (!string.IsNullOrEmpty(fileName) && regex.IsMatch(fileName))
                    {
                        // The full entry name is returned, not just the file name.
                        yield return e.Name;
                    }
                }
            }
        }

		/// <summary>
		/// Returns an enumerator of all project directories matching the given pattern
		/// </summary>
		public sealed override IEnumerable<string> ProjectDirectories(string searchPattern, string relDirPath = null)
        {
            var regex = ConvertPatternToRegex(searchPattern);

            foreach (ZipEntry e in zipFile)
            {
                string dir = Path.GetDirectoryName(e.Name);
			    // The parent of each entry's folder is compared with relDirPath, so a folder
			    // matches through any entry inside it and may be returned more than once.
			    string parentDir = !string.IsNullOrEmpty(dir) ? Path.GetDirectoryName(dir) : null;

                if (parentDir == relDirPath)
                {
                    string fileName = Path.GetFileName(dir);

                    if (regex.IsMatch(fileName))
                    {
                        // The entry name is returned, not the folder path, so callers should use
                        // only whether any result exists, as HasDBLSettings does.
                        yield return e.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a text reader for the file <paramref name="relFilePath"/>.
        /// Defaults the file encoding to UTF-8.
        /// </summary>
		/// <param name="relFilePath">The relative path</param>
		/// <param name="encoding">The encoding, may be <c>null</c> to take the default (UTF-8)</param>
		/// <returns>A text reader</returns>
		public sealed override TextReader OpenFileForRead(string relFilePath, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            try
            {
                return new LockingStreamReader(this.zipFile, GetEntry(relFilePath, true), encoding);
            }
            catch (ZipException)
            {
                // A wrong password shows as a ZipException and is turned into
                // FileNotFoundException, the same error callers get for a missing entry.
                throw new FileNotFoundException(string.Format("File {0} can not be loaded from resource (maybe because it uses the wrong password).", relFilePath));
            }
        }

        /// <summary>
        /// Reads the object out of the XML file
        /// Returns null if the file doesn't exist.
        /// </summary>
        /// <param name="relFilePath">The relative path</param>
        /// <returns>The deserialized object from the XML file</returns>
        public sealed override T GetXml<T>(string relFilePath)
        {
            // A missing file gives default(T) instead of throwing.
            if (!Exists(relFilePath))
                return default(T);

            using (var reader = OpenFileForRead(relFilePath))
                return PtxUtils.Memento.GetXml<T>(reader, relFilePath);
        }

        /// <summary>
        /// Returns a binary reader for the file <paramref name="relFilePath"/>
        /// </summary>
        public sealed override BinaryReader OpenFileForByteRead(string relFilePath)
        {
            try
            {
                return new LockingBinaryReader(this.zipFile, GetEntry(relFilePath, true));
            }
            catch (ZipException)
            {
                throw new FileNotFoundException(string.Format("File {0} can not be loaded from resource (maybe because it uses the wrong password).", relFilePath));
            }
        }

        /// <summary>
        /// Returns an XML reader for the relative path <paramref name="relFilePath"/>.
        /// </summary>
        public sealed override XmlTextReader OpenFileForXmlRead(string relFilePath)
        {
            try
            {
                return new LockingXmlReader(this.zipFile, GetEntry(relFilePath, true));
            }
            catch (ZipException)
            {
                throw new FileNotFoundException(string.Format("File {0} can not be loaded from resource (maybe because it uses the wrong password).", relFilePath));
            }
        }

        #endregion ProjectFileManager implementation

        #region Protected methods

		/// <summary>
		/// Gets the zip entry with the specified name
		/// </summary>
		/// <param name="fileName">The relative path to the file in the zip container</param>
		/// <param name="checkUsesEncryption">true to throw an exception when the file is
		/// neither encrypted nor compressed when this is a password-protected zip file; only used
		/// when this object is configured to check the encryption</param>
		/// <returns>The zip entry with the specified name</returns>
		protected ZipEntry GetEntry(string fileName, bool checkUsesEncryption)
        {
            // Backslashes are normalized so callers can pass either separator.
            fileName = fileName.Replace('\\', '/');
            ZipEntry entry = zipFile.GetEntry(fileName);
			if (entry == null)
				ThrowFileNotFoundException(fileName);

			// Check if the file is not encrypted (which could theoretically only happen if there was patching going on, but better safe than sorry)
			if (checkUsesEncryption && zipRequiresPassword)
				CheckUsesEncryption(entry);

			return entry;
		}

		/// <summary>
		/// Checks whether the specified entry is encrypted
		/// </summary>
		/// <param name="entry">The entry to check if it is encrypted</param>
		protected static void CheckUsesEncryption(ZipEntry entry)
        {
            // NB: IsCrypted seems to only be true if you opened the ZipFile with the correct
            // password.  If you try with no password, or you use the "check encryption only"
            // flag.
            if (!entry.IsCrypted)
            {
                // Opening the stream without using the password just seems to stop at some point, but I have no objection to 
                // the correct behavior, which is to throw a FileNotFoundException here.  
                // This will allow us to use this FileNotFoundException to mean that the resource is known to be BAD if we
                // want to avoid re-attempts to download it.
                throw new FileNotFoundException("File '" + entry.Name + "' can not be loaded from resource because it can not be verified.", entry.Name);
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Creates or loads a ZipFile with the specified name from the standard Paratext
        /// directory for resources or dictionaries
        /// </summary>
		/// <param name="projectName">The name of the project</param>
		/// <param name="fullPath">The full path for the zip file</param>
        /// <param name="isDictionary"><c>true</c> for spell checking dictionaries; <c>false</c> for Paratext resources</param>
		/// <returns>A ZipFile created by loading the specified file or else a new empty one at that path</returns>
		[NotNull]
        private static ZipFile CreateZipFile(string projectName, string fullPath, bool isDictionary)
        {
            // Construct path to the project file
            var resourcePath = fullPath ?? Path.Combine(isDictionary ? ScrTextCollection.DictionariesDirectory : ScrTextCollection.ResourcesDirectory,
                                      projectName + resourceFileExtension);

            // Create or load zip file
            if (!File.Exists(resourcePath))
                return ZipFile.Create(resourcePath);

            // A missing file gets a new empty archive at that path rather than an error.
            return new ZipFile(resourcePath);
        }

        /// <summary>
        /// Throws a FileNotFoundException for the given file with the name of the resource file.
        /// </summary>
        private void ThrowFileNotFoundException(string fileName)
        {
            throw new FileNotFoundException("Could not find file " + fileName + " in '" + projectName + "' resource", fileName);
        }

        /// <summary>
        /// Makes a regex of a file search pattern ("*" any text, "?" any one character; case
        /// ignored) that matches whole file names.
        /// </summary>
        private static Regex ConvertPatternToRegex(string searchPattern)
        {
            return new Regex("^" + Regex.Escape(searchPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase);
        }

        #endregion Private methods

        #region Nested type: DBLSettings

        /// <summary>
        /// A class representing the DBL settings of the resource as defined by the 
        /// folder/file names in the <see cref="DBLFolderName"/>.
        /// </summary>
        public sealed class DBLSettings
        {
            /// <summary>
            /// Back reference to the parent.
            /// </summary>
            [NotNull]
            private readonly ZippedProjectFileManagerBase rpfm;

            /// <summary>
            /// Every setting below is read lazily and cached on first use; an empty or non-positive
            /// value counts as not yet read.
            /// </summary>
            private HexId id;

            private string fullName;
            private int dblRevision = -1;
            private string languageiso6393;
            private string permissionsChecksum;
            private string manifestChecksum;
            private DateTime createdTimestamp;

            /// <summary>
            /// Initializes a new instance of the <see cref="DBLSettings"/> class.
            /// </summary>
            public DBLSettings(ZippedProjectFileManagerBase rpfm)
            {
                this.rpfm = rpfm;

                string namesPath = Path.Combine(DBLFolderName, "names");
                if (rpfm.Exists(namesPath))
                {
                    // Only the full name is read eagerly; resource_fullname is preferred, then
                    // nameCommon, then an empty string.
                    var json = JObject.Parse(rpfm.ReadAllText(Path.Combine(DBLFolderName, "names")));
                    fullName = JsonServices.GetString(json, "resource_fullname", JsonServices.GetString(json, "nameCommon", ""));
                }
            }

            /// <summary>
            /// Performs the DBL integrity check, which can throw exceptions. Used so that the file can be
            /// completely read and an error thrown or not before an object is constructed. The settings
            /// have to be read in and verified lazily, becuase the zip file may be left open if not all
            /// properties or accessed.
            /// </summary>
            internal void DBLSettingsIntegrityCheck()
            {
                // Saves us from specifically checking with 'if' statements and probably running the same code paths. Do this
                // inside each 'check' method in the case that someone was lazy and outside client code doesn't check the settings first.
                GetIdAndCheck();
                // Each getter throws on invalid data, so calling all of them checks the archive up
                // front; language and name are not checked here.
                GetRevisionAndCheck();
                GetPermissionsChecksumAndCheck();
                GetManifestChecksumAndCheck();
            }

            /// <summary>
            /// Returns true if the resource contains DBL Settings.
            /// </summary>
            public bool HasDBLSettings
            {
                get
                {
                    // True when any entry lies in a subfolder of the DBL folder.
                    return rpfm.ProjectDirectories("*", DBLFolderName).Any();
                }
            }

            /// <summary>
            /// Gets the id from the highest-named id file in the ".dbl" subfolder.
            /// Guaranteed to be non-null if the resource is DBL compliant, otherwise the resource is bad.
            /// </summary>
            /// <exception cref="DBLSettingsIntegrityCheckException">If the resource is invalid DBL</exception>
            [NotNull]
            public HexId Id
            {
                get
                {
                    if (id == null)
                        id = GetIdAndCheck();

                    return id;
                }
            }

            /// <summary>
            /// Gets the raw Name of the resource, which is taken from the json English resource_fullname.
            /// </summary>
            [CanBeNull]
            public string Name
            {
                get { return fullName; }
            }

            /// <summary>
            /// Gets the dbl revision from the ".dbl" subfolder.
            /// Guaranteed to be non-null if the resource is DBL compliant, otherwise the resource is bad.
            /// </summary>
            /// <exception cref="DBLSettingsIntegrityCheckException">If the resource is invalid DBL</exception>
            public int Revision
            {
                get
                {
                    // A valid revision is always positive, so zero or less means it has not been
                    // read yet.
                    if (dblRevision <= 0)
                        dblRevision = GetRevisionAndCheck();

                    return dblRevision;
                }
            }

            /// <summary>
            /// Gets the ISO 639-3 three-letter language code.
            /// Guaranteed to be non-null if the resource is DBL compliant, otherwise the resource is bad.
            /// </summary>
            /// <exception cref="DBLSettingsIntegrityCheckException">If the resource is invalid DBL</exception>
            [NotNull]
            public string LanguageIso639_3
            {
                get
                {
                    if (string.IsNullOrEmpty(languageiso6393))
                        languageiso6393 = GetLanguageIso6393AndCheck();

                    return languageiso6393;
                }
            }

            /// <summary>
            /// Gets the Permissions checksum from the ".dbl" subfolder.
            /// Guaranteed to be non-null if the resource is DBL compliant, otherwise the resource is bad.
            /// </summary>
            /// <exception cref="DBLSettingsIntegrityCheckException">If the resource is invalid DBL</exception>
            [NotNull]
            public string PermissionsChecksum
            {
                get
                {
                    if (string.IsNullOrEmpty(permissionsChecksum))
                        permissionsChecksum = GetPermissionsChecksumAndCheck();

                    return permissionsChecksum;
                }
            }

            /// <summary>
            /// Gets the manifest checksum from the ".dbl" subfolder.
            /// Guaranteed to be non-null if the resource is DBL compliant, otherwise the resource is bad.
            /// </summary>
            /// <exception cref="DBLSettingsIntegrityCheckException">If the resource is invalid DBL</exception>
            [NotNull]
            public string ManifestChecksum
            {
                get
                {
                    if (string.IsNullOrEmpty(manifestChecksum))
                        manifestChecksum = GetManifestChecksumAndCheck();

                    return manifestChecksum;
                }
            }

            /// <summary>
            /// Gets the created timestamp from the ".dbl" subfolder.
            /// </summary>
            public DateTime CreatedTimestamp
            {
                get
                {
                    // MinValue marks that the timestamp has not been read yet.
                    if (createdTimestamp == DateTime.MinValue)
                        createdTimestamp = GetCreatedTimestamp();

                    return createdTimestamp;
                }
            }

            /// <summary>
            /// Returns the requested DBL setting name. The folder and setting names should both be exactly as
            /// specified in the DBL standard.
            /// </summary>
            /// <exception cref="DBLSettingsIntegrityCheckException">If the resource is invalid DBL</exception>
            private string GetDBLFileNameSettingAndCheck([NotNull] string settingName)
            {
                //This throws bad DBL when they didn't exist. All settings that get checked should use this mechanism
                // to check what should be valid DBL.
                string settingsFile = GetDBLFileNameSetting(settingName);
                // The value is stored as a file name under the setting folder, for example
                // .dbl/revision/5 gives "5".
                string fullPath = Path.Combine(DBLFolderName, settingName, settingsFile ?? "");
                // A missing setting is reported as a missing file, using the path where it was
                // expected.
                if (string.IsNullOrEmpty(settingsFile))
                    rpfm.ThrowFileNotFoundException(fullPath);

                //Ensures that if the file can get to this retrieval method, you can stream it.
                rpfm.GetEntry(fullPath, true);

                // The entry is fetched with the encryption check so that a value from an
                // unencrypted file in a protected archive is rejected.
                return settingsFile;
            }

            /// <summary>
            /// Returns settings useful for DBL entry information.
            /// </summary>
            /// <returns>The name of the earliest descendent file in the folder</returns>
            [CanBeNull]
            private string GetDBLFileNameSetting([NotNull] string folderName)
            {
                // The oldest file by entry timestamp wins when a setting folder holds more than
                // one.
                string result = rpfm.ProjectFiles("*", Path.Combine(DBLFolderName, folderName))
                    .OrderBy(rpfm.GetLastWriteTime)
                    .FirstOrDefault();

                if (result != null)
                    return Path.GetFileName(result);
                return null;
            }

            private HexId GetIdAndCheck()
            {
                return HexId.FromStr(GetDBLFileNameSettingAndCheck("id"));
            }

            private string GetFullNameAndCheck()
            {
                return GetDBLFileNameSettingAndCheck("name");
            }

            private int GetRevisionAndCheck()
            {
                string dblRevisionString = GetDBLFileNameSettingAndCheck("revision");
                // Text that is not a positive integer, for example "0" or "abc", is treated as
                // invalid DBL.
                if (!int.TryParse(dblRevisionString, out var dblRevision) || dblRevision <= 0)
                    throw new DBLSettingsIntegrityCheckException(rpfm.projectName, $"Invalid DBL Revision {dblRevisionString}");
                return dblRevision;
            }

            private string GetLanguageIso6393AndCheck()
            {
                // The language code sits one level deeper, under language/iso.
                return GetDBLFileNameSettingAndCheck(Path.Combine("language","iso"));
            }

            private string GetPermissionsChecksumAndCheck()
            {
                return GetDBLFileNameSettingAndCheck("permissions-checksum");
            }

            private string GetManifestChecksumAndCheck()
            {
                return GetDBLFileNameSettingAndCheck("p8z-manifest-checksum");
            }

            private DateTime GetCreatedTimestamp()
            {
                //This is explicitly not checked because it is our own implementation detail - we can always look this up.
                string manifestChecksumFile = GetDBLFileNameSetting("p8z-manifest-checksum");
                // If no manifest-checksum file exists, Path.Combine gets null and throws
                // ArgumentNullException.
                return rpfm.GetLastWriteTime(Path.Combine(DBLFolderName, "p8z-manifest-checksum", manifestChecksumFile));
            }
        }

        #endregion
    }
}
