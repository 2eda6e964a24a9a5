using System;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// One version of a project file taking part in a merge: its project, contents and dates.
	/// </summary>
	public interface IProjectFileClassifier
	{
		/// <summary>
		/// The project the file belongs to (null when there is none).
		/// </summary>
		ScrText ScrText { get; }

		/// <summary>
		/// The contents decoded as text (null when there is no data).
		/// </summary>
		string Text { get; set; }

		/// <summary>
		/// The raw contents.
		/// </summary>
		byte[] Data { get; set; }

		/// <summary>
		/// The version written in the file, if its type has one.
		/// </summary>
		FileVersion FileVersion { get; }

		/// <summary>
		/// When the file was last modified.
		/// </summary>
		DateTime ModificationDateTime { get; }

		/// <summary>
		/// The book number of a book file (0 otherwise).
		/// </summary>
		int BookNum { get; }

		/// <summary>
		/// Replaces the contents with those of the given file.
		/// </summary>
		void Read(string fullPathName);
	}
}
