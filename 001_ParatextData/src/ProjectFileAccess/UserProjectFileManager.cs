using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using JetBrains.Annotations;
using PtxUtils;
using PtxUtils.Files;
using SIL.IO;

namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>
	/// This is the FileManager for normal user projects in the <see cref="ScrTextCollection.SettingsDirectory"/>.
	/// All <see cref="ScrText"/>s that are not <see cref="ResourceProjectFileManager"/>s have one of these.
	/// All file manipulation must be done through this FileManager. No other code manipulates the files within
	/// the user <see cref="ScrText.Directory"/>s or their <see cref="ScrText.DefaultProjectDirs"/>.
	/// </summary>
	internal sealed class UserProjectFileManager : ProjectFileManager
	{
		#region Constructor and Destructor
		/// <summary>
		/// Constructs the file manager for <paramref name="scrText"/>.
		/// </summary>
		public UserProjectFileManager(ScrText scrText)
            : base(scrText, null)
        {
        }
		#endregion

		#region ProjectFileManager implementation

        /// <summary>
        /// True iff this project is writable both in its permissions and logistically
        /// </summary>
        public override bool IsWritable
        {
            get
            {
                // Observers may read but not write, so every write path below checks this first
                // and either warns and returns or throws.
                return scrText.Permissions.HaveRoleNotObserver;
            }
        }

        /// <summary>
        /// Returns true iff a file exists at the given relative path within the project.
        /// </summary>
        public override bool Exists(string relFilePath)
        {
            return File.Exists(CreateFullPath(relFilePath));
        }

        /// <summary>
        /// Deletes the file at the given path.
        /// </summary>
        public override void Delete(string relFilePath)
        {
            if (!IsWritable)
            {
                Trace.TraceWarning("Delete called when project is not writable: {0}", relFilePath);
                return;
            }
            // The change notification wraps the delete so observers of this path see it as one
            // change.
            using (ChangeHelper(relFilePath))
            {
				RobustFile.Delete(CreateFullPath(relFilePath));
			}
        }

        /// <summary>
        /// Deletes the directory at the given path, recursively deleting all files and subdirectories within.
        /// </summary>
        public override void DeleteDirectory(string relDirPath)
        {
            // Unlike the file operations, this neither checks IsWritable nor raises a change
            // notification.
            Directory.Delete(CreateFullPath(relDirPath), true);
        }

        /// <summary>
        /// Moves a file from <paramref name="relFilePath"/> to <paramref name="newRelPath"/>.
        /// </summary>
        public override void MoveFile(string relFilePath, string newRelPath)
        {
            // A write to a read-only project is logged and skipped here instead of throwing, so
            // callers see no error.
            if (!IsWritable)
            {
                Trace.TraceWarning("MoveFile called when project is not writable: {0} -> {1}", relFilePath, newRelPath);
                return;
            }
            string fullPath = CreateFullPath(newRelPath);
            // The target folder must exist before the move, or RobustFile.Move fails for a new
            // subfolder.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
       
            // Both source and destination are inside the change scope, since the move removes one
            // path and creates the other.
            using (ChangeHelper(relFilePath))
            using (ChangeHelper(newRelPath))
 			{
				RobustFile.Move(CreateFullPath(relFilePath), fullPath);
			}
        }

        /// <summary>
        /// Copies a file from absSourceFilePath to <paramref name="dstRelPath"/>
        /// </summary>
		public override void CopyFile(string absSourceFilePath, string dstRelPath)
        {
			if (!IsWritable)
			{
				Trace.TraceWarning("CopyFile called when project is not writable: {0}", dstRelPath);
				return;
			}

            string dstFullPath = CreateFullPath(dstRelPath);
            // The destination folder is created first so a copy into a new subfolder succeeds; an
            // existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(dstFullPath));

            using (ChangeHelper(dstRelPath))
            {
				RobustFile.Copy(absSourceFilePath, dstFullPath, true);
			}
		}

        /// <summary>
        /// Returns an <see cref="IEnumerator"/> of relative file paths in the project directory matching <paramref name="searchPattern"/>
        /// located within the directory <paramref name="relDirPath"/>.
        /// </summary>
        public override IEnumerable<string> ProjectFiles(string searchPattern, string relDirPath = null)
        {
            // A null or empty relDirPath means the project root.
            string path = !string.IsNullOrEmpty(relDirPath) ? CreateFullPath(relDirPath) : CreateFullPath();

            // A missing folder yields an empty sequence instead of letting EnumerateFiles throw.
            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            // Results are made relative to the project root, not to relDirPath, so they can be
            // passed straight back to this manager.
            return Directory.EnumerateFiles(path, searchPattern).Select(f => FileUtils.RelativeFileName(CreateFullPath(), f));
        }

        /// <summary>
        /// Returns an <see cref="IEnumerator"/> of relative directory paths in the project directory matching <paramref name="searchPattern"/>
        /// located within the directory <paramref name="relDirPath"/>.
        /// </summary>
        public override IEnumerable<string> ProjectDirectories(string searchPattern, string relDirPath = null)
        {
            string path = !string.IsNullOrEmpty(relDirPath) ? CreateFullPath(relDirPath) : CreateFullPath();

            if (!Directory.Exists(path))
                return Enumerable.Empty<string>();

            // As with files, paths are relative to the project root.
            return Directory.EnumerateDirectories(path, searchPattern).Select(d => FileUtils.RelativeFileName(CreateFullPath(), d));
        }

        /// <summary>
        /// Invokes <paramref name="writeFile"/>, passing it a path to a temporary file.
        /// If <paramref name="validateFile"/> is not null, it is invoked with the same argument.
        /// If validation succeeds, the temporary file is moved to its place in the project.
        /// If validation fails, an UnintelligibleFileException is thrown.
        /// </summary>
        public override void WriteFileCreatingBackup(string relFilePath, Action<string> writeFile, Action<string> validateFile = null)
        {
            if (!IsWritable)
            {
                Trace.TraceWarning("WriteFileCreatingBackup called when project is not writable: {0}", relFilePath);
                return;
            }

			using (ChangeHelper(relFilePath))
			{
				// The helper works with full paths, but callers expect relative ones, so each path
				// is converted back before writeFile and validateFile see it.
				BackupFileUtils.WriteFileCreatingBackup(
                    CreateFullPath(relFilePath),
                    fullPath => writeFile(FileUtils.RelativeFileName(CreateFullPath(), fullPath)),
                    fullPath => { if (validateFile != null) validateFile(FileUtils.RelativeFileName(CreateFullPath(), fullPath)); });
			}
        }

        /// <summary>
        /// Returns a TextReader that can be used to read the file at <paramref name="relFilePath"/>.
        /// <see cref="Encoding"/>.UTF8 is returned if encoding is null.
        /// </summary>
        public override TextReader OpenFileForRead(string relFilePath, Encoding encoding = null)
        {
            // A null encoding falls back to UTF-8.
            return new StreamReader(CreateFullPath(relFilePath), encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// Returns a BinaryReader that can be used to read the file at <paramref name="relFilePath"/>.
        /// </summary>
        public override BinaryReader OpenFileForByteRead(string relFilePath)
        {
            return new BinaryReader(new FileStream(CreateFullPath(relFilePath), FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        /// <summary>
        /// Returns a <see cref="XmlTextReader"/> that can be used to read the XML file at <paramref name="relFilePath"/>.
        /// </summary>
        public override XmlTextReader OpenFileForXmlRead(string relFilePath)
        {
            return new XmlTextReader(CreateFullPath(relFilePath));
        }

        /// <summary>
        /// Returns a <see cref="TextWriter"/> that can be used to write to <paramref name="relFilePath"/>
        /// <see cref="Encoding"/>.UTF8 is returned if encoding is null.
        /// </summary>
        public override TextWriter OpenFileForWrite(string relFilePath, Encoding encoding = null)
        {
            // Unlike the void write methods, the stream openers throw, because a caller holding a
            // writer would otherwise write nowhere.
            if (!IsWritable)
                throw new InvalidOperationException("Project " + scrText.Name + " is not writable: Attempted to write to " + relFilePath);

            var fullFilePath = CreateFullPath(relFilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));

            // The writer owns the change helper and disposes it only after its stream is flushed
            // and closed, so the change is reported after the data is on disk.
            return new NotifyingTextWriter(ChangeHelper(relFilePath),
                fullFilePath, encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// Returns a <see cref="BinaryWriter"/> that can be used to write to <paramref name="relFilePath"/>.
        /// </summary>
        public override BinaryWriter OpenFileForByteWrite(string relFilePath)
        {
            if (!IsWritable)
                throw new InvalidOperationException("Project " + scrText.Name + " is not writable: Attempted to write to " + relFilePath);

            // This path does not create missing parent folders, unlike OpenFileForWrite.
            return new NotifyingBinaryWriter(ChangeHelper(relFilePath),
                new FlushingStream(CreateFullPath(relFilePath)));
        }

        /// <summary>
        /// Serializes <paramref name="obj"/> to the file at <paramref name="relFilePath"/>.
        /// </summary>
        public override void SetXml<T>(T obj, string relFilePath)
        {
            if (!IsWritable)
            {
                Trace.TraceWarning("SetXml called when project is not writable: {0}", relFilePath);
                return;
            }

			string fullPath = CreateFullPath(relFilePath);


			// Create the directory if it doesn't exist.
			var relDirPath = Path.GetDirectoryName(relFilePath);
			// GetDirectoryName returns null only for a root path; an empty result for a bare file
			// name still reaches CreateDirIfNotExist and resolves to the project folder.
			if (relDirPath != null)
				CreateDirIfNotExist(relDirPath);

			using (ChangeHelper(relFilePath))
				Memento.SetXml(obj, fullPath);
        }

        /// <summary>
        /// Deserializes the contents of the file at <paramref name="relFilePath"/> as a T
        /// using an <see cref="XmlSerializer"/>.
        /// </summary>
        public override T GetXml<T>(string relFilePath)
        {
            return PersistedParatextFile.ReadXmlFile<T>(CreateFullPath(relFilePath), scrText);
        }

        /// <summary>
        /// Returns the last-modified time of the file <paramref name="relFilePath"/>
        /// </summary>
        public override DateTime GetLastWriteTime(string relFilePath)
        {
            return File.GetLastWriteTime(CreateFullPath(relFilePath));
        }

        /// <summary>
        /// Creates a directory at <paramref name="relDirPath"/> if one does not exist already.
        /// </summary>
        public override void CreateDirIfNotExist(string relDirPath)
        {
        	// This throws rather than warns, so SetXml relies on its own IsWritable check running
        	// first.
        	if (!IsWritable)
				throw new InvalidOperationException("Project " + scrText.Name + " is not writable: Attempted to write to " + relDirPath);

			var fullPath = CreateFullPath(relDirPath);
			if (!Directory.Exists(fullPath))
				Directory.CreateDirectory(fullPath);
        }

        /// <summary>
        /// Returns the full path of the figure file in the figures folder of the project.
        /// </summary>
        public override string MakeSureFigureIsAccessible([NotNull] string fileName)
        {
            // Only the path is built here; the file is not checked for existence.
            return CreateFullPath(Path.Combine(figuresFolder, fileName));
        }

        #endregion

        #region Other private methods

        /// <summary>
        /// Creates the full absolute path for the file specified by the 
        /// relative path and ensures that its components are cased properly.
        /// </summary>
        private string CreateFullPath(string relPath = "")
        {
            // FixCase adjusts each path component to the casing on disk, which matters on
            // case-sensitive file systems.
            return FixCase(Path.Combine(scrText.Directory, relPath));
        }
        #endregion

        #region Nested private classes

        /// <summary>
        /// Wraps the provided changeHelper and BinaryWriter so they will be disposed properly.
        /// </summary>
        private sealed class NotifyingBinaryWriter : BinaryWriter
        {
            private readonly IDisposable changeHelper;
            public NotifyingBinaryWriter(IDisposable changeHelper, Stream stream)
                : base(stream)
            {
                this.changeHelper = changeHelper;
            }

            /// <summary>
            /// Clean up by first disposing of this object and then calling
            /// <see cref="changeHelper"/>'s dispose if 
            /// <paramref name="disposing"/> is true.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                // The base stream is closed before the change helper is disposed, so the
                // notification follows the completed write.
                base.Dispose(disposing);
                if (disposing)
                    changeHelper.Dispose();
            }
        }

        /// <summary>
        /// Wrapper that uses encoding and wraps and disposes of an IDisposable objects like 
        /// changeHelper for scoping. Also will handle flushing to disk at appropriate
        /// times.
        /// </summary>
        private sealed class NotifyingTextWriter : StreamWriter
        {
            private readonly IDisposable changeHelper;

            public NotifyingTextWriter(IDisposable changeHelper, string fullFilePath, Encoding encoding)
                : base(new FlushingStream(fullFilePath), encoding)
            {
                // Line endings stay CRLF on every platform so project files match across systems.
                NewLine = "\r\n"; // Always use CRLF even on Linux/Mac
                this.changeHelper = changeHelper;
            }

            /// <summary>
            /// Clean up by first disposing of this object and then calling
            /// <see cref="changeHelper"/>'s dispose if 
            /// <paramref name="disposing"/> is true.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                // The stream is closed first, then the change notification is released.
                base.Dispose(disposing);
                if (disposing)
                    changeHelper.Dispose();
            }
        }
        #endregion
    }
}
