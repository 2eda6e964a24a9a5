using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// The additions of a study-bible additions project, read from and saved at once to its
	/// StudyBibleAdditions.xml.
	/// </summary>
	public class StudyBibleOperations
	{
		private const string fileName = "StudyBibleAdditions.xml";
		private readonly ScrText scrText;
		private StudyBibleAdditions additions;

		/// <summary>The additions of <paramref name="scrText"/>.</summary>
		public StudyBibleOperations(ScrText scrText)
		{
			this.scrText = scrText;
		}

		/// <summary>
		/// The path, in a repository, of the file that holds the additions of one book.
		/// </summary>
		public static string GetFilePath(int bookNum)
		{
			return "Additions/" + Canon.BookNumberToId(bookNum) + ".xml";
		}

		private List<UsfmModify> Additions
		{
			get
			{
				if (additions == null)
				{
					additions = scrText.FileManager.Exists(fileName) ?
						scrText.FileManager.GetXml<StudyBibleAdditions>(fileName) : null;
					additions = additions ?? new StudyBibleAdditions();
				}
				return additions.UsfmModifyList;
			}
		}

		/// <summary>The additions still attached to their place in the base text.</summary>
		public IEnumerable<UsfmModify> ConnectedAdditions => Additions.Where(a => !a.Attachment.Disconnected).ToList();

		/// <summary>The additions whose place in the base text was lost.</summary>
		public IEnumerable<UsfmModify> CachedGlobalDisconnects => Additions.Where(a => a.Attachment.Disconnected).ToList();

		/// <summary>The addition of that id; null when there is none.</summary>
		public UsfmModify FindById(string guid)
		{
			return Additions.FirstOrDefault(a => a.Guid == guid);
		}

		/// <summary>Adds an addition and saves the file.</summary>
		public void AddAddition(UsfmModify addition)
		{
			addition.Deleted = false;
			Additions.Add(addition);
			Save();
		}

		/// <summary>Removes an addition (marking it <see cref="UsfmModify.Deleted"/>) and saves the file.</summary>
		public void RemoveAddition(UsfmModify addition)
		{
			Additions.RemoveAll(a => a.Guid == addition.Guid);
			addition.Deleted = true;
			Save();
		}

		private void Save()
		{
			scrText.FileManager.SetXml(additions, fileName);
		}
	}
}
