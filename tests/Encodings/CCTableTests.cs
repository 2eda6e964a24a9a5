/*
 * Checks that a CC table read from a .cct file in a test project transforms the bytes it is given,
 * and that naming a table file that does not exist fails as soon as the table is constructed.
 */
using System.IO;
using System.Text;
using Paratext.Data;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Encodings
{
	/// <summary>CC tables run through the native library (the pass-through stand-in in stubs/CCNative).</summary>
	[Collection("ProjectModel")]
	public class CCTableTests
	{
		[Fact]
		public void TableRunOnTextGivesItsOutputWithBareLineFeedsMadeCrLf()
		{
			using (var project = new TestProject())
			{
				// The table file is written into the project folder before the CCTable is created,
				// because the constructor looks for it there by name.
				File.WriteAllText(Path.Combine(project.Dir, "Changes.cct"), "c pass-through table\n");
				using (var table = new CCTable(project.Open(), "Changes.cct"))
				{
					// The input mixes bare LF endings (verses 1 and 3) with one CRLF (verse 2) and
					// a non-ASCII é, so the expected output shows that only bare LFs gain a CR and
					// that the UTF-8 bytes of é pass through unchanged.
					byte[] output = table.Run(Encoding.UTF8.GetBytes("\\v 1 Caf\u00e9\n\\v 2 b\r\n\\v 3 c\n"));
					Assert.Equal("\\v 1 Caf\u00e9\r\n\\v 2 b\r\n\\v 3 c\r\n", Encoding.UTF8.GetString(output));
				}
			}
		}

		[Fact]
		public void MissingTableFileIsReportedWhenTheTableIsMade()
		{
			using (var project = new TestProject())
			{
				// No file is written, so construction itself throws, and the message names the
				// missing table.
				var e = Assert.Throws<FileNotFoundException>(() => new CCTable(project.Open(), "Missing.cct"));
				Assert.Contains("Missing.cct", e.Message);
			}
		}
	}
}
