using System;
using System.IO;
using System.Text;

namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>
	/// The file manager of a resource or dictionary: reads its files out of its zip file
	/// (with the DBL metadata in it) and refuses every change.
	/// </summary>
	public sealed class ResourceProjectFileManager : ZippedProjectFileManagerBase
	{
		/// <summary>
		/// Opens the zip file at <paramref name="zipPath"/> of the resource <paramref name="name"/>,
		/// with the password <paramref name="passwordProvider"/> gives.
		/// </summary>
		public ResourceProjectFileManager(string name, IZippedResourcePasswordProvider passwordProvider, string zipPath,
			bool isDictionary)
			: base(name, true, passwordProvider, zipPath, isDictionary)
		{
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void Delete(string relFilePath)
		{
			throw new AttemptedResourceWritingException(relFilePath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void DeleteDirectory(string relDirPath)
		{
			throw new AttemptedResourceWritingException(relDirPath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void MoveFile(string relFilePath, string newRelPath)
		{
			throw new AttemptedResourceWritingException(newRelPath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void CopyFile(string absSourceFilePath, string dstRelPath)
		{
			throw new AttemptedResourceWritingException(dstRelPath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void WriteFileCreatingBackup(string relFilePath, Action<string> writeFile, Action<string> validateFile = null)
		{
			throw new AttemptedResourceWritingException(relFilePath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override TextWriter OpenFileForWrite(string relFilePath, Encoding encoding = null)
		{
			throw new AttemptedResourceWritingException(relFilePath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override BinaryWriter OpenFileForByteWrite(string relFilePath)
		{
			throw new AttemptedResourceWritingException(relFilePath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void SetXml<T>(T obj, string relFilePath)
		{
			throw new AttemptedResourceWritingException(relFilePath);
		}

		/// <summary>Refused: a resource is read-only.</summary>
		public override void CreateDirIfNotExist(string relDirPath)
		{
			throw new AttemptedResourceWritingException(relDirPath);
		}

		/// <summary>
		/// A figure of the resource, copied out of the zip file into the temp folder; its path there.
		/// </summary>
		public override string MakeSureFigureIsAccessible(string fileName)
		{
			string path = Path.Combine(Path.GetTempPath(), projectName, figuresFolder, fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, ReadAllBytes(Path.Combine(figuresFolder, fileName)));
			return path;
		}
	}
}
