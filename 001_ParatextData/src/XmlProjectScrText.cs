using System;
using System.Diagnostics;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data
{
	public class XmlProjectScrText : ScrText
	{
        /// <param name="name">Project name (short name lookups are cheap, full name lookups require
        /// enumerating all projects until one that matches is found)</param>
        /// <param name="associatedUser">User that gets assigned to currently selected user on load</param>
        /// <param name="ignoreLoadErrors">Ignore load errors (defaults to false)</param>
        public XmlProjectScrText(ProjectName name, ParatextUser associatedUser, bool ignoreLoadErrors = false)
			: base(name, associatedUser, ignoreLoadErrors, false, false, false)
		{
			Load(ignoreLoadErrors);
		}

        /// <param name="shortName">Project short name</param>
        /// <param name="associatedUser">User that gets assigned to currently selected user on load</param>
        /// <param name="ignoreLoadErrors">Ignore load errors (defaults to false)</param>
        public XmlProjectScrText(string shortName, ParatextUser associatedUser, bool ignoreLoadErrors = false)
			: base(new ProjectName(shortName), associatedUser, ignoreLoadErrors, false, false, false)
		{
			Load(ignoreLoadErrors);
		}

		public override bool IsProtectedText
		{
			get
			{
				return false;
			}
		}

        public override bool IsResourceProject
        {
            get
            {
                return false;
            }
        }

        public override string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			return base.GetText(vref, singleChapter, doMapIn);
		}

		/// <summary>
		/// When no lock is passed, one is taken for this file and released again at the end; a
		/// passed lock stays open for the caller.
		/// </summary>
		public void PutText(string filename, string xml, WriteLock textLock)
		{
			bool autoClosedLock = false;
			Trace.TraceInformation("PutText {0}", filename);

			if (textLock == null)
			{
				textLock = ObtainLock(filename);
				// Set only when a lock was really obtained, so the finally block never calls
				// Release on null.
				autoClosedLock = textLock != null;
			}

			try
			{
				if (textLock == null)
					throw new LockNotObtainedException("Text lock not available");

				// The lock may be wider, such as all project files, but it must contain this
				// file's scope.
				WriteScope writeLockScope = WriteScope.ProjectFile(this, filename);
				if (!textLock.Scope.Contains(writeLockScope))
					throw new ArgumentException($"writeScope : Scope ({writeLockScope}) is outside of lock ({textLock.Scope})");

                void writeFile(string newpath)
                {
                    try
                    {
                        FileManager.WriteAllText(newpath, xml);
                    }
                    catch (Exception ex)
                    {
                        throw new FileWriteException(filename, ex);
                    }
                }

				// The write runs through a callback so FileManager can take its backup around it;
				// any write error is wrapped with the file name.
				FileManager.WriteFileCreatingBackup(filename, writeFile);

				// Listeners are told only after the write succeeded; a failed write throws before
				// this point.
				textLock.NotifyChange(WriteScope.ProjectFile(this, filename));
			}
			finally
			{
				if (autoClosedLock)
					textLock.Release();
			}
        }

        public WriteLock ObtainLock(
            string filename,
            LockRequestHandler lockRequestHandler = null,
            bool quickFailDuringPrereleaseNotify = false)
        {
            return WriteLockManager.Default.ObtainLock(WriteScope.ProjectFile(this, filename), nameof(XmlProjectScrText), lockRequestHandler, quickFailDuringPrereleaseNotify);
        }

        public IGetFileText GetFileText(string filename)
        {
            return new FileGetText(this, filename);
        }

        public override string FullName
        {
            get
            {
                var localName = base.FullName;
                return string.IsNullOrWhiteSpace(localName) ? base.Name : localName;
            }
        }
    }

    /// <summary>
    /// An interface for getting text content of a file where the reference to the file is recorded
    /// </summary>
    public interface IGetFileText
    {
        /// <summary>
        /// Get the text content of a file.
        /// </summary>
        /// <returns>The text content of the file</returns>
        string GetText(string relativePath);
    }

    public class FileGetText : IGetFileText
    {
        private ScrText scrText;

        private string filename;

        public FileGetText(ScrText scrText, string filename)
        {
            this.scrText = scrText;
            this.filename = filename;
        }

        /// <summary>
        /// The parameter hides the stored filename field, so the path given to this call is the one
        /// read.
        /// </summary>
        public string GetText(string filename)
        {
            return scrText.FileManager.ReadAllText(filename);
        }
    }
}
