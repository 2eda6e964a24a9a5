using System;
using System.IO;
using Paratext.Data;
using Paratext.Data.Users;
using Xunit;

namespace Tests.ProjectModel
{
	/// <summary>
	/// A projects folder in a temp folder with project TPJ (Settings.xml, GEN and EXO) and a
	/// folder that is no project; the collection is initialized on it. Deleted on Dispose.
	/// </summary>
	public sealed class TestProject : IDisposable
	{
		/// <summary>A new id for each project, so that no lock or cached file of one test reaches another.</summary>
		public readonly string Id = HexId.CreateNew().ToString();
		public const string Genesis = "\\id GEN Test\r\n\\c 1\r\n\\p\r\n\\v 1 In the beginning.\r\n\\v 2 The earth.\r\n\\c 2\r\n\\p\r\n\\v 1 Thus.\r\n";
		public static readonly ParatextUser Ann = new ParatextUser("Ann", false);

		public readonly string Folder = Path.Combine(Path.GetTempPath(), "pm" + Guid.NewGuid().ToString("N"));

		public TestProject()
		{
			string dir = Path.Combine(Folder, "TPJ");
			Directory.CreateDirectory(dir);
			Directory.CreateDirectory(Path.Combine(Folder, "NotAProject"));
			File.WriteAllText(Path.Combine(dir, "Settings.xml"), "<ScriptureText><Name>TPJ</Name><FullName>Test project</FullName>" +
				"<Guid>" + Id + "</Guid><Versification>4</Versification><BooksPresent>11</BooksPresent>" +
				"<FileNamePrePart></FileNamePrePart><FileNameBookNameForm>41MAT</FileNameBookNameForm>" +
				"<FileNamePostPart>TPJ.SFM</FileNamePostPart><Encoding>65001</Encoding>" +
				"<TranslationInfo>Standard::</TranslationInfo></ScriptureText>");
			File.WriteAllText(Path.Combine(dir, "01GENTPJ.SFM"), Genesis);
			File.WriteAllText(Path.Combine(dir, "02EXOTPJ.SFM"), "\\id EXO\r\n\\c 1\r\n\\p\r\n\\v 1 These are the names.\r\n");
			ScrTextCollection.Initialize(Folder);
		}

		public string Dir => Path.Combine(Folder, "TPJ");

		/// <summary>A new ScrText on the project, opened for Ann.</summary>
		public ScrText Open() => new XmlProjectScrText(new ProjectName(Dir), Ann);

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}
	}

	/// <summary>The tests share the static project collection, so they run one at a time.</summary>
	[CollectionDefinition("ProjectModel", DisableParallelization = true)]
	public sealed class ProjectModelCollection
	{
	}
}
