/*
 * Imports a USX file by rebuilding USFM from it and passing that to the SFM importer. ImportText
 * loads the XML, rebuilds USFM over the whole document, normalizes it, splits it into books and
 * imports them. It returns the first extracted book number, or 0 when none is found, and rethrows
 * load or conversion errors as UsxImporterException with the path.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using JetBrains.Annotations;
using Paratext.Data.UserCommunication;
using SIL.Extensions;

namespace Paratext.Data
{
	public class UsxImporter
	{
		private readonly ImportSfmText sfmImporter;
		private readonly ScrText scrText;

		/// <summary>
		/// Constructor
		/// </summary>
		public UsxImporter(ScrText scrText)
		{
			sfmImporter = new ImportSfmText(scrText);
			this.scrText = scrText;
		}

		/// <summary>
		/// Imports the USX contained in filenames. The returned books are loaded with auto-save stopped
		/// and unsaved changed intact. If successful a timestamp is also obtained.
		/// </summary>
		/// <returns>bookNum. 0 if failure</returns>
		public int ImportFile([NotNull] string path, bool replaceEntireBook = true)
		{
			string sText = SIL.IO.RobustFile.ReadAllText(path, Encoding.UTF8);

			return ImportText(sText, path, replaceEntireBook);
		}

		internal int ImportText(string text, string path, bool replaceEntireBook = true)
		{
			string sUsfm;
			try
			{
				var usx = new XmlDocument();
				// No resolver, so external DTDs and entities are not fetched. Preserved whitespace
				// keeps the single spaces that the fragmenter treats as text.
				usx.XmlResolver = null;
				usx.PreserveWhitespace = true;
				usx.LoadXml(text);
				UsxFragmenter.FindFragments(scrText.DefaultStylesheet, usx.CreateNavigator(), stopExpression, out sUsfm, scrText.Settings.AllowInvisibleChars);
			}
			catch (Exception e)
			{
				throw new UsxImporterException(e.Message, path);
			}

			// Normalized with the stylesheet of book 1, whatever book the file holds.
			string normUsfm = UsfmToken.NormalizeUsfm(scrText.ScrStylesheet(1), sUsfm, false, scrText);
			var fileInfos = new List<PtwFileInfo>();
			sfmImporter.ExtractBooks(normUsfm, fileInfos);
			if (fileInfos.Count == 0)
				return 0;

			// Only the first book's number is returned, even when several books are imported.
			int bookNum = fileInfos[0].BookNum;
			var sourceAndDestFileInfo = fileInfos.Select(fileInfo => new SourceAndDestFileInfo
				{
					SourceFile = fileInfo,
					DestFile = new PtwFileInfo(scrText, fileInfo.BookNum),
					IncludeThisFile = true
				}).ToList();

			sfmImporter.ImportBooks(sourceAndDestFileInfo, replaceEntireBook);
			return bookNum;
		}

		/// <summary>
		/// Matches no node, so the walk runs until the document root is left.
		/// </summary>
		private static readonly XPathExpression stopExpression = XPathExpression.Compile("*[false()]");
	}

	[Serializable]
	public class UsxImporterException : Exception
	{
		private readonly string fileName;

		public UsxImporterException(string message, string fileName) : base(message)
		{
			this.fileName = fileName;
		}

		public string FileName => fileName;
	}
}
