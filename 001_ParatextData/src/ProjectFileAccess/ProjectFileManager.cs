using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>
	/// All reading and writing of a project's files goes through its file manager
	/// (<see cref="ScrText.FileManager"/>); paths are relative to the project.
	/// </summary>
	public abstract class ProjectFileManager : IDisposable
	{
		/// <summary>The folder of a project that holds its figures.</summary>
		protected const string figuresFolder = "figures";

		/// <summary>The project (null for a manager that reads a zip on its own).</summary>
		protected readonly ScrText scrText;
		/// <summary>The project's short name.</summary>
		protected readonly string projectName;

		/// <summary>
		/// Creates the manager of <paramref name="scrText"/>'s files (or of the project named
		/// <paramref name="projectName"/> when no ScrText is given).
		/// </summary>
		protected ProjectFileManager(ScrText scrText, string projectName)
		{
			this.scrText = scrText;
			this.projectName = projectName ?? scrText?.Name;
		}

		/// <summary>True when files of the project may be written.</summary>
		public abstract bool IsWritable { get; }

		/// <summary>True when the file exists.</summary>
		public abstract bool Exists(string relFilePath);

		/// <summary>Deletes the file.</summary>
		public abstract void Delete(string relFilePath);

		/// <summary>Deletes the folder with all it holds.</summary>
		public abstract void DeleteDirectory(string relDirPath);

		/// <summary>Moves a file within the project.</summary>
		public abstract void MoveFile(string relFilePath, string newRelPath);

		/// <summary>Copies a file from outside into the project.</summary>
		public abstract void CopyFile(string absSourceFilePath, string dstRelPath);

		/// <summary>The files matching <paramref name="searchPattern"/> in the folder (null: the project folder).</summary>
		public abstract IEnumerable<string> ProjectFiles(string searchPattern, string relDirPath = null);

		/// <summary>The folders matching <paramref name="searchPattern"/> in the folder (null: the project folder).</summary>
		public abstract IEnumerable<string> ProjectDirectories(string searchPattern, string relDirPath = null);

		/// <summary>
		/// Writes a file through <paramref name="writeFile"/> (given the path to write), keeping
		/// a backup of the old file until the new one is in place.
		/// </summary>
		public abstract void WriteFileCreatingBackup(string relFilePath, Action<string> writeFile, Action<string> validateFile = null);

		/// <summary>Opens a file as text (UTF-8 when no encoding is given).</summary>
		public abstract TextReader OpenFileForRead(string relFilePath, Encoding encoding = null);

		/// <summary>Opens a file as bytes.</summary>
		public abstract BinaryReader OpenFileForByteRead(string relFilePath);

		/// <summary>Opens a file as XML.</summary>
		public abstract XmlTextReader OpenFileForXmlRead(string relFilePath);

		/// <summary>Opens a file for writing text (UTF-8 when no encoding is given).</summary>
		public abstract TextWriter OpenFileForWrite(string relFilePath, Encoding encoding = null);

		/// <summary>Opens a file for writing bytes.</summary>
		public abstract BinaryWriter OpenFileForByteWrite(string relFilePath);

		/// <summary>Writes <paramref name="obj"/> as XML.</summary>
		public abstract void SetXml<T>(T obj, string relFilePath) where T : class;

		/// <summary>Reads an XML file into a T; null when missing or unreadable.</summary>
		public abstract T GetXml<T>(string relFilePath) where T : class;

		/// <summary>The time the file was last written.</summary>
		public abstract DateTime GetLastWriteTime(string relFilePath);

		/// <summary>Creates the folder when missing.</summary>
		public abstract void CreateDirIfNotExist(string relDirPath);

		/// <summary>The full path of a figure of the project.</summary>
		public abstract string MakeSureFigureIsAccessible(string fileName);

		/// <summary>Releases what the manager holds open.</summary>
		public virtual void Dispose()
		{
		}

		/// <summary>Reads a text file (UTF-8).</summary>
		public string ReadAllText(string relFilePath)
		{
			using (TextReader reader = OpenFileForRead(relFilePath))
				return reader.ReadToEnd();
		}

		/// <summary>Reads the lines of a text file.</summary>
		public string[] ReadAllLines(string relFilePath, Encoding encoding)
		{
			var lines = new List<string>();
			using (TextReader reader = OpenFileForRead(relFilePath, encoding))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					lines.Add(line);
			}
			return lines.ToArray();
		}

		/// <summary>Reads the bytes of a file.</summary>
		public byte[] ReadAllBytes(string relFilePath)
		{
			using (BinaryReader reader = OpenFileForByteRead(relFilePath))
			using (var bytes = new MemoryStream())
			{
				reader.BaseStream.CopyTo(bytes);
				return bytes.ToArray();
			}
		}

		/// <summary>Writes a text file (UTF-8).</summary>
		public void WriteAllText(string relFilePath, string text)
		{
			using (TextWriter writer = OpenFileForWrite(relFilePath))
				writer.Write(text);
		}

		/// <summary>
		/// Wraps a change to a project file: refuses a path that leads out of the project; when
		/// disposed, tells the write-lock listeners that the file (for a book's file, the book's
		/// text) changed.
		/// </summary>
		protected IDisposable ChangeHelper(string relFilePath)
		{
			if (Path.IsPathRooted(relFilePath) || relFilePath.Split('/', '\\').Contains(".."))
				throw new ArgumentException("Not a path within the project: " + relFilePath);
			int bookNum = scrText.Settings.GetBookNumberFromFilename(relFilePath);
			return new ChangeNotice(bookNum != 0 ? WriteScope.ProjectText(scrText, bookNum) :
				WriteScope.ProjectFile(scrText, relFilePath));
		}

		/// <summary>
		/// Gives each part of <paramref name="fullPath"/> the case of the file or folder that
		/// exists on disk, so names written in another case are found on case-sensitive systems.
		/// </summary>
		protected static string FixCase(string fullPath)
		{
			string root = Path.GetPathRoot(fullPath);
			string result = root;
			foreach (string part in fullPath.Substring(root.Length).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
			{
				if (part.Length == 0)
					continue;
				string exact = Path.Combine(result, part);
				if (!File.Exists(exact) && !Directory.Exists(exact) && Directory.Exists(result))
				{
					string match = Directory.EnumerateFileSystemEntries(result)
						.FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
					if (match != null)
						exact = match;
				}
				result = exact;
			}
			return result;
		}

		private sealed class ChangeNotice : IDisposable
		{
			private readonly WriteScope scope;

			public ChangeNotice(WriteScope scope)
			{
				this.scope = scope;
			}

			public void Dispose()
			{
				WriteLockManager.Default.NotifyChange(scope);
			}
		}
	}
}
