using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SIL.Scripture;

namespace Paratext.Data.UserCommunication
{
	/// <summary>
	/// Imports USFM text into a project: splits text holding one or more books at their \id
	/// lines, then writes the books (whole, or chapter by chapter) into the project.
	/// </summary>
	public class ImportSfmText
	{
		private static readonly Regex bookStartRegex = new Regex(@"\\id\s+(?<id>\w{3})\b", RegexOptions.Compiled);
		private static readonly Regex chapterRegex = new Regex(@"\\c\s+(?<chapter>\d+)", RegexOptions.Compiled);
		private readonly ScrText scrText;

		/// <summary>
		/// An importer into the given project.
		/// </summary>
		public ImportSfmText(ScrText scrText)
		{
			this.scrText = scrText;
		}

		/// <summary>
		/// Adds to fileInfos one entry (book number and text) for each book in the text, a book
		/// running from its \id line to the next; text before the first \id and books of unknown
		/// ids are left out.
		/// </summary>
		public void ExtractBooks(string usfm, List<PtwFileInfo> fileInfos)
		{
			MatchCollection matches = bookStartRegex.Matches(usfm ?? "");
			for (int i = 0; i < matches.Count; i++)
			{
				int bookNum = Canon.BookIdToNumber(matches[i].Groups["id"].Value.ToUpperInvariant());
				if (bookNum <= 0)
					continue;
				int end = i + 1 < matches.Count ? matches[i + 1].Index : usfm.Length;
				fileInfos.Add(new PtwFileInfo
				{
					BookNum = bookNum,
					Text = usfm.Substring(matches[i].Index, end - matches[i].Index),
					ModificationDateTime = DateTime.Now
				});
			}
		}

		/// <summary>
		/// Writes each included source book into the project: the whole book when
		/// replaceEntireBook is set, otherwise only the chapters the source holds (the text before
		/// the first chapter goes with chapter 1).
		/// </summary>
		public void ImportBooks(List<SourceAndDestFileInfo> files, bool replaceEntireBook)
		{
			foreach (SourceAndDestFileInfo file in files)
			{
				if (!file.IncludeThisFile)
					continue;
				int bookNum = file.SourceFile.BookNum;
				string text = file.SourceFile.Text ?? "";
				if (replaceEntireBook)
				{
					scrText.PutText(bookNum, 0, false, text, null);
					continue;
				}

				MatchCollection chapters = chapterRegex.Matches(text);
				if (chapters.Count == 0)
				{
					scrText.PutText(bookNum, 1, false, text, null);
					continue;
				}
				for (int i = 0; i < chapters.Count; i++)
				{
					int start = i == 0 ? 0 : chapters[i].Index;
					int end = i + 1 < chapters.Count ? chapters[i + 1].Index : text.Length;
					int chapterNum = int.Parse(chapters[i].Groups["chapter"].Value);
					scrText.PutText(bookNum, chapterNum, false, text.Substring(start, end - start), null);
				}
			}
		}
	}
}
