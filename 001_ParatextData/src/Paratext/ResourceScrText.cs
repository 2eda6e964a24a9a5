using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Ionic.Zip;
using NetLoc;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using Paratext.Users;
using PtxUtils;

namespace Paratext
{
    /// <summary>
    /// This class represents a protected resource, whose scripture files reside in a zip
    /// file.
    /// </summary>
    public sealed class ResourceScrText : ScrText
    {
        private readonly IZippedResourcePasswordProvider _passwordProvider;
        /// <summary>
        /// This cache is shared by all instances and maps archive path to last write time; it is
        /// loaded lazily from ValidResources.xml on first use.
        /// </summary>
        private static SerializableDictionary<string, string> checkedResources;

        public ResourceScrText(string name, IZippedResourcePasswordProvider passwordProvider,
            bool ignoreLoadErrors = false, bool isDictionary = false) : base(name, ignoreLoadErrors, isDictionary, false)
        {
            _passwordProvider = passwordProvider;
            Load(ignoreLoadErrors);
        }

        public override string Name
        {
            // The name comes from the archive file, so only assigning the same value is allowed.
            set
            {
                //don't allow assignment of name since
                //this is really properties of a zip file
                if (name != value)
                    throw new InvalidOperationException("Can not change the name of a resource");
            }
        }

        public override bool IsProtectedText
        {
            get { return true; }
        }

        public override bool IsResourceProject
        {
            get { return true; }
        }

        public override string Directory
        {
            get
            {
                return ScrTextCollection.ResourcesDirectory;
            }
        }

        protected override PermissionManager CreatePermissionManager()
        {
            return new ResourcePermissionManager(this);
        }

        protected override ProjectSettings CreateProjectSettings(bool ignoreFileMissing)
        {
            var settings = new ResourceProjectSettings(this, ignoreFileMissing);
            // Settings are created after the file manager, so the integrity check can read the
            // archive through FileManager.
            CheckDBLIntegrity(settings);
            return settings;
        }

        protected override ProjectFileManager CreateFileManager()
        {
            string fileName = isDictionary ? ScrTextCollection.DictionariesDirectory : ScrTextCollection.ResourcesDirectory;
            // The archive sits in the dictionaries or resources folder, named after the resource
            // with a .p8z extension.
            string zipPath = Path.Combine(fileName, Name + ".p8z");
            // A resource that fails the password check is deleted before the load fails, so the
            // user has to reinstall it rather than keep hitting a corrupt file.
            if (!CheckResource(zipPath))
            {
                FileUtilities.SHDeleteFile(zipPath);
                string filename = Path.GetFileName(zipPath);
                throw new ProjectLoadException(string.Format(Localizer.Str( "Paratext deleted the corrupt resource file ({0}). To reinstall it, use File > Download/Install Resources."), filename), UnsupportedReason.Corrupted);
            }
            // The file manager is only built after the archive has passed the password check.
            return new ResourceProjectFileManager(Name, _passwordProvider, isDictionary);
        }

        private bool CheckResource(string zipPath)
        {
            string checkedResourcesFile = Path.Combine(ScrTextCollection.SettingsDirectory, "ValidResources.xml");
            if (checkedResources == null)
            {    // load
                if (File.Exists(checkedResourcesFile))
                {
                    checkedResources = Memento.GetXml<SerializableDictionary<string, string>>(checkedResourcesFile);
                }
                // A missing or unreadable cache file starts an empty cache, so every archive gets
                // rechecked.
                if (checkedResources == null)
                {
                    checkedResources = new SerializableDictionary<string, string>();
                }
            }
            // A cache hit counts only while the stored write time still matches the file, which
            // saves reopening the archive on every load.
            string savedModDate;
            if (checkedResources.TryGetValue(zipPath, out savedModDate))
            {
                // we've seen this zipfile before
                if (savedModDate == File.GetLastWriteTime(zipPath).ToString())
                    return true;
                // The stale entry is dropped, so a file that now fails the check stays out of the
                // cache.
                checkedResources.Remove(zipPath);  // recheck, and eventually resave, if file changed
            }

            if (!ZipFile.CheckZipPassword(zipPath, _passwordProvider.GetPassword()))
            {
                return false;
            }
            // Only archives that pass are recorded, and the cache is written to disk on each new
            // pass.
            checkedResources[zipPath] = File.GetLastWriteTime(zipPath).ToString();
            Memento.SetXml(checkedResources, checkedResourcesFile);
            return true;
        }

        private void CheckDBLIntegrity(ProjectSettings settings)
        {
            // Any time we access a resource project we should double check that the header 
            // and language settings of the DBL settings file are in sync with the settings 
            // file.
            if (settings.RequiresDBLCheck)
            {
                // The cast through object lets this call reach the zipped base type that
                // DBLSettings takes.
                var dblSettings = new ZippedProjectFileManagerBase.DBLSettings((ZippedProjectFileManagerBase)(object)FileManager);
                dblSettings.DBLSettingsIntegrityCheck();
            }
        }

        [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
        private sealed class ResourceProjectSettings : ProjectSettings
        {
            public ResourceProjectSettings(ScrText scrText, bool ignoreFileMissing) : base(scrText, ignoreFileMissing)
            {
            }

            public override string FullName
            {
                get
                {
                    var prjectFileManager = (ResourceProjectFileManager)(object)fileManager;
                    // A DBL name wins over the base full name; a null file manager or an empty
                    // name falls back to the base.
                    if (!string.IsNullOrEmpty(prjectFileManager?.DBLResourceSettings.Name))
                        return prjectFileManager.DBLResourceSettings.Name;

                    return base.FullName;
                }
            }

            public override bool Editable
            {
                get
                {
                    return false;
                }
                set
                {
                    throw new SafetyCheckException("Text is zipped and cannot be made editable");
                }
            }

            public override bool IsZippedResource
            {
                get { return true; }
            }

            /// <summary>
            /// This blocks the generic setter too, so Editable can't be switched on through the
            /// back door.
            /// </summary>
            public override void SetSetting(Setting setting, string parmValue)
            {
                if (setting == Setting.Editable)
                    throw new SafetyCheckException("Text is zipped and cannot be made editable");
                
                base.SetSetting(setting, parmValue);
            }
        }
    }
}
