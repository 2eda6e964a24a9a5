using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using NetLoc;
using Paratext.Data.Archiving;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;
using PtxUtils.Progress;

namespace Paratext.Data
{
	/// ----------------------------------------------------------------------------------------
	/// <summary>
	/// This class implements an XML-formatted Resource Text in Paratext.
	/// </summary>
	/// ----------------------------------------------------------------------------------------
	public class XmlResourceScrText : ResourceScrText
	{
		/// <summary>
		/// Set only after the zip passes the check in CreateFileManager; stays null if the check
		/// fails and the load throws.
		/// </summary>
		private string sourceDirectory;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlResourceScrText" /> class.
		/// </summary>
		/// <param name="name">The Project name.</param>
		/// <param name="associatedUser">Paratext user associated with this scrText</param>
		/// <param name="passwordProvider">The provider of the password for zip files.</param>
		/// <param name="ignoreLoadErrors">if set to <c>true</c>, everything will be done
		/// possible to get the resource loaded regardless of errors.</param>
		/// <param name="isDictionary">if set to <c>true</c>, indicates a resource that is
		/// a dictionary.</param>
		/// <param name="isMarbleRsource">Is a Marble Resource</param>
		/// ------------------------------------------------------------------------------------
		public XmlResourceScrText(ProjectName name, ParatextUser associatedUser, IZippedResourcePasswordProvider passwordProvider,
			bool ignoreLoadErrors = false, bool isDictionary = false, bool isMarbleRsource = false) :
				base(name, associatedUser, passwordProvider, ignoreLoadErrors, isDictionary, isMarbleRsource)
		{
			// Runs after the base constructor, so overrides such as CreateFileManager may see
			// fields of this class still unset.
			Load(ignoreLoadErrors);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlResourceScrText" /> class.
		/// </summary>
		/// <param name="shortName">Short name of the resource.</param>
		/// <param name="associatedUser">Paratext user associated with this scrText</param>
		/// <param name="passwordProvider">The provider of the password for zip files.</param>
		/// <param name="ignoreLoadErrors">if set to <c>true</c>, everything will be done
		/// possible to get the resource loaded regardless of errors.</param>
		/// <param name="isDictionary">if set to <c>true</c>, indicates a resource that is a
		/// dictionary.</param>
		/// <param name="isMarbleRsource">Is a Marble Resource</param>
		/// ------------------------------------------------------------------------------------
		public XmlResourceScrText(string shortName, ParatextUser associatedUser, IZippedResourcePasswordProvider passwordProvider,
			bool ignoreLoadErrors = false, bool isDictionary = false, bool isMarbleRsource = false) :
				base(new ProjectName(shortName), associatedUser, passwordProvider, ignoreLoadErrors,
				isDictionary, isMarbleRsource)
		{
			Load(ignoreLoadErrors);
		}

		/// ------------------------------------------------------------------------------------
		protected override ProjectSettings CreateProjectSettings(bool ignoreFileMissing)
		{
			return new XmlResourceProjectSettings(this, ignoreFileMissing);
		}

		/// ------------------------------------------------------------------------------------
		protected override ProjectFileManager CreateFileManager()
		{
			string zipPath = GetZipPath();
			// The same path serves as source and cache key, so the validity cache is keyed by
			// where the resource lives.
			if (!CheckResource(zipPath, zipPath, _passwordProvider))
			{
				// The resource is corrupt, so delete it
				FileUtils.SHDeleteFile(zipPath);
				string resourceName = Path.GetFileName(zipPath);
				// The file is already gone when this is thrown, so a retry fails to find the
				// resource rather than meeting the corrupt zip again.
				throw new ProjectLoadException(string.Format(
					Localizer.Str("XmlResourceScrText_1",
					"Paratext deleted the corrupt resource file ({0}). To reinstall it, use " +
					"'Paratext > Download/Install resources'."),
					resourceName), UnsupportedReason.Corrupted);
			}
			// Recorded only once the zip has been accepted.
			sourceDirectory = Path.GetDirectoryName(zipPath);
			return new ResourceProjectFileManager(Name, _passwordProvider, zipPath, isDictionary);
		}

		/// <summary>
		/// Resources already found to be valid, keyed by path, with their last write time.
		/// </summary>
		private static SerializableDictionary<string, string> checkedResources;

		/// ------------------------------------------------------------------------------------
		public static bool CheckResource(string srcZipPath, string destZipPath, IZippedResourcePasswordProvider passwordProvider)
		{
			// Loaded once per process into a static dictionary; later calls reuse the in-memory
			// copy and write it back after each newly verified file.
			string checkedResourcesPath = Path.Combine(ScrTextCollection.SettingsDirectory, "ValidResources.xml");
			if (checkedResources == null)
			{
				if (File.Exists(checkedResourcesPath))
					checkedResources = Memento.GetXml<SerializableDictionary<string, string>>(checkedResourcesPath);
				// Covers both a missing settings file and one that could not be read into a
				// dictionary.
				if (checkedResources == null)
					checkedResources = new SerializableDictionary<string, string>();
			}

			string lastChangeTime;
			// The key is the destination path while the timestamp comes from the source path, so a
			// caller can validate a file before it is copied into place.
			if (checkedResources.TryGetValue(destZipPath, out lastChangeTime))
			{
				// If the last change to the file was the moment when the validity
				// of the file was signed off, then we don't need to check it any further.
				if (lastChangeTime == File.GetLastWriteTime(srcZipPath).ToString())
					return true;

				// Since this last-change time criterion failed, we know that the zip file has been
				// modified. It could be that it has been fixed since, so we retest the file below.
				checkedResources.Remove(destZipPath);
			}

			// If there are any errors checking or validating the resource file, we return false.
			try
			{
				using (var zipFile = new ZipFile(srcZipPath))
				{
					// The password is set before verifying because the entries of a protected zip
					// cannot be read without it.
					zipFile.Password = passwordProvider.GetPassword();
					var resourceVerifier = new ZipResourceVerifier(zipFile);
					if (!resourceVerifier.Verify())
					{
						return false;
					}
				} // Close the zip file before saving the results
			}
			catch
			{
				// Any exception, including a wrong password or a missing file, counts as a corrupt
				// resource, and the caller then deletes the file.
				return false;
			}

			// If we get here, the file is okay and we don't have to check it again unless it
			// is changed.
			checkedResources[destZipPath] = File.GetLastWriteTime(srcZipPath).ToString();

			// Even if there is an error saving the results, we return true since we do in fact
			// know that the resource is valid.
			ErrorUtils.IgnoreErrors("Saving check resource results is not critical", () =>
				{ Memento.SetXml(checkedResources, checkedResourcesPath); });
			return true;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the path of the source file
		/// </summary>
		/// ------------------------------------------------------------------------------------
		protected override string GetZipPath()
		{
			if (!isDictionary)
				return FullPath;

			// Dictionaries are looked up by name in the shared dictionaries folder rather than at
			// the project path.
			return Path.Combine(ScrTextCollection.DictionariesDirectory, Name + ".xml1z");
		}

		/// ------------------------------------------------------------------------------------
		protected override PermissionManager CreatePermissionManager()
		{
			return new XmlResourcePermissionManager(this);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Represents project settings of a Paratext resource.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private sealed class XmlResourceProjectSettings : ResourceProjectSettings
		{
			/// ------------------------------------------------------------------------------------
			public XmlResourceProjectSettings(ScrText scrText, bool ignoreFileMissing)
				: base(scrText, ignoreFileMissing)
			{
			}

			/// ------------------------------------------------------------------------------------
			public override string FullName
			{
				// Falls back to the short name when the settings give no full name, so displays
				// never show an empty title.
				get => string.IsNullOrWhiteSpace(base.FullName) ? Name : base.FullName;
			}

			/// ------------------------------------------------------------------------------------
			public override bool Editable
			{
				get { return false; }
				// Setting to false also throws, because the setter never looks at the value.
				set { throw new SafetyCheckException("Text is zipped and cannot be made editable"); }
			}

			/// ------------------------------------------------------------------------------------
			public override bool IsZippedResource
			{
				get { return true; }
			}
		}
	}
}
