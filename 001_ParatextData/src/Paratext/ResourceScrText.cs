using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using NetLoc;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using PtxUtils;

namespace Paratext
{
    /// <summary>
    /// This class represents a protected resource, whose scripture files reside in a zip
    /// file.
    /// </summary>
    public class ResourceScrText : ScrText
    {
        /// <summary>The provider of the password of the zip file.</summary>
        protected readonly IZippedResourcePasswordProvider _passwordProvider;

        /// <summary>
        /// Opens the resource <paramref name="name"/> for <paramref name="associatedUser"/>.
        /// </summary>
        public ResourceScrText(ProjectName name, ParatextUser associatedUser, IZippedResourcePasswordProvider passwordProvider,
            bool ignoreLoadErrors = false, bool isDictionary = false, bool isMarbleResource = false)
            : base(name, associatedUser, ignoreLoadErrors, isDictionary, isMarbleResource, false)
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
            string zipPath = GetZipPath();
            // A resource that fails the password check is deleted before the load fails, so the
            // user has to reinstall it rather than keep hitting a corrupt file.
            if (!XmlResourceScrText.CheckResource(zipPath, zipPath, _passwordProvider))
            {
                FileUtils.SHDeleteFile(zipPath);
                string filename = Path.GetFileName(zipPath);
                throw new ProjectLoadException(string.Format(Localizer.Str( "Paratext deleted the corrupt resource file ({0}). To reinstall it, use File > Download/Install Resources."), filename), UnsupportedReason.Corrupted);
            }
            // The file manager is only built after the archive has passed the password check.
            return new ResourceProjectFileManager(Name, _passwordProvider, zipPath, isDictionary);
        }

        /// <summary>
        /// The path of the zip file: the resource named after the project, with a .p8z
        /// extension, in the dictionaries or resources folder.
        /// </summary>
        protected virtual string GetZipPath()
        {
            return Path.Combine(isDictionary ? ScrTextCollection.DictionariesDirectory : ScrTextCollection.ResourcesDirectory, Name + ".p8z");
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

        /// <summary>
        /// The settings of a zipped resource: never editable.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
        protected class ResourceProjectSettings : ProjectSettings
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
            public override void SetSetting(string setting, string parmValue)
            {
                if (setting == "Editable")
                    throw new SafetyCheckException("Text is zipped and cannot be made editable");
                
                base.SetSetting(setting, parmValue);
            }
        }
    }
}
