/*
 * Checks that a project set to code page 1252 reads its Exodus file as single-byte text and writes
 * a changed chapter back in that encoding, confirmed both by the raw file bytes and by a fresh
 * open.
 */
using System.IO;
using System.Text;
using Paratext.Data;
using SIL.Scripture;
using Xunit;

namespace Tests.ProjectModel
{
	[Collection("ProjectModel")]
	public class EncodingTests
	{
		[Fact]
		public void BookOfLegacyCodePageProjectIsReadAndWrittenThroughItsEncoder()
		{
			using (var project = new TestProject())
			{
				string settings = Path.Combine(project.Dir, "Settings.xml");
				// The settings TestProject wrote are edited before anything opens the project, so
				// it opens with the changed encoding.
				File.WriteAllText(settings, File.ReadAllText(settings).Replace("<Encoding>65001<", "<Encoding>1252<"));
				string book = Path.Combine(project.Dir, "02EXOTPJ.SFM");
				File.WriteAllBytes(book, Encoding.Latin1.GetBytes("\\id EXO\r\n\\c 1\r\n\\p\r\n\\v 1 Caf\u00e9.\r\n"));

				ScrText scrText = project.Open();
				Assert.Equal("Caf\u00e9.", scrText.GetVerseText(new VerseRef(2, 1, 1)).Trim());
				Assert.Equal("\\id EXO\r\n\\c 1\r\n\\p\r\n\\v 1 Caf\u00e9.\r\n", new PtwFileInfo(scrText, 2).Text);

				scrText.PutText(2, 1, false, "\\c 1\r\n\\p\r\n\\v 1 \u00c9t\u00e9.\r\n", null);
				Assert.Equal(Encoding.Latin1.GetBytes("\\c 1\r\n\\p\r\n\\v 1 \u00c9t\u00e9.\r\n"), File.ReadAllBytes(book));
				Assert.Equal("\u00c9t\u00e9.", project.Open().GetVerseText(new VerseRef(2, 1, 1)).Trim());
			}
		}
	}
}
