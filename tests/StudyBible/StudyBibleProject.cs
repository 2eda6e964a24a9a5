using System;
using System.IO;
using Paratext.Data;
using Tests.ProjectModel;

namespace Tests.StudyBible
{
	/// <summary>
	/// The test project TPJ (whose GEN 1:1 has a footnote) as base text, and a study-bible
	/// additions project SBA on it (with a new id each time, since merged texts are cached by id).
	/// </summary>
	public sealed class StudyBibleProject : IDisposable
	{
		public const string Genesis = "\\id GEN Test\r\n\\c 1\r\n\\p\r\n\\v 1 In the beginning\\f + \\ft old note\\f* God created.\r\n" +
			"\\v 2 The earth was empty.\r\n\\q1 It was dark.\r\n\\c 2\r\n\\p\r\n\\v 1 Thus.\r\n";
		public readonly TestProject Base = new TestProject();

		public StudyBibleProject()
		{
			File.WriteAllText(Path.Combine(Base.Dir, "01GENTPJ.SFM"), Genesis);
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "Settings.xml"), "<ScriptureText><Name>SBA</Name><Guid>" +
				Guid.NewGuid().ToString("N") + "01234567</Guid><Versification>4</Versification>" +
				"<FileNamePostPart>SBA.SFM</FileNamePostPart><Encoding>65001</Encoding>" +
				"<TranslationInfo>StudyBibleAdditions:TPJ:" + Base.Id + "</TranslationInfo></ScriptureText>");
			ScrTextCollection.Initialize(Base.Folder);
		}

		public string Dir => Path.Combine(Base.Folder, "SBA");

		/// <summary>A new ScrText on the additions project, opened for Ann.</summary>
		public ScrText Open() => new XmlProjectScrText(new ProjectName(Dir), TestProject.Ann);

		public void Dispose() => Base.Dispose();
	}
}
