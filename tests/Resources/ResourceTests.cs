/*
 * Builds password-protected resource zips in the resources folder from an in-memory map of entry
 * names to texts. It then opens them as resource projects to check reading, metadata and refused
 * writes. It also checks failure on a wrong password, an unencrypted entry, or bad or missing
 * metadata. Files gives the map, with switches for the name, revision, check flag and names entry;
 * WriteZip encrypts each entry but one; Open supplies the password through the provider class.
 * Each test runs inside a using block of a TestProject, disposed at its end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Paratext;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Resources
{
	[Collection("ProjectModel")]
	public class ResourceTests
	{
		/// <summary>
		/// Written into both Settings.xml and the .dbl/id entry; the tests compare the opened
		/// project's Guid and DBL id against it.
		/// </summary>
		private const string Id = "fedcba9876543210fedcba9876543210fedcba98";
		private const string Password = "secret";

		/// <summary>
		/// Hands the resource reader the password it was made with, right or wrong.
		/// </summary>
		private sealed class PasswordProvider : IZippedResourcePasswordProvider
		{
			private readonly string password;
			public PasswordProvider(string password) => this.password = password;
			public string GetPassword() => password;
		}

		/// <summary>The files of a resource: Settings.xml, GEN and the .dbl/ metadata.</summary>
		private static Dictionary<string, string> Files(string name = "RES", string revision = "3", bool requiresDBLCheck = true,
			bool dblNames = true)
		{
			// The metadata entries are empty: the value is the last part of the entry path, so
			// ".dbl/revision/3" gives revision 3 and ".dbl/language/iso/eng" gives "eng".
			var files = new Dictionary<string, string>
			{
				["Settings.xml"] = "<ScriptureText><Name>" + name + "</Name><FullName></FullName><Guid>" + Id + "</Guid>" +
					"<Versification>4</Versification><BooksPresent>1</BooksPresent><FileNamePostPart>RES.SFM</FileNamePostPart>" +
					"<RequiresDBLCheck>" + (requiresDBLCheck ? "T" : "F") + "</RequiresDBLCheck></ScriptureText>",
				["01GENRES.SFM"] = TestProject.Genesis,
				[".dbl/id/" + Id] = "",
				[".dbl/revision/" + revision] = "",
				[".dbl/language/iso/eng"] = "",
				[".dbl/permissions-checksum/1a2b"] = "",
				[".dbl/p8z-manifest-checksum/3c4d"] = "",
			};
			// The resource_fullname value becomes the full name; without this entry an XML
			// resource takes its short name as full name.
			if (dblNames)
				files[".dbl/names"] = "{\"resource_fullname\": \"Resource Bible\", \"nameCommon\": \"Common\"}";
			return files;
		}

		/// <summary>Writes the zip of a resource into the resources folder, encrypted but for <paramref name="plainEntry"/>.</summary>
		private static string WriteZip(string fileName, Dictionary<string, string> files, string plainEntry = null)
		{
			Directory.CreateDirectory(ScrTextCollection.ResourcesDirectory);
			string path = Path.Combine(ScrTextCollection.ResourcesDirectory, fileName);
			// Disposing the stream finishes the zip, so it is complete before any resource reads
			// it.
			using (var zip = new ZipOutputStream(File.Create(path)))
			{
				foreach (KeyValuePair<string, string> file in files)
				{
					// The password applies to the entries put after it is set, so it is set again
					// for each entry and cleared only for the plain one.
					zip.Password = file.Key == plainEntry ? null : Password;
					zip.PutNextEntry(new ZipEntry(file.Key));
					byte[] bytes = Encoding.UTF8.GetBytes(file.Value);
					zip.Write(bytes, 0, bytes.Length);
				}
			}
			return path;
		}

		/// <summary>
		/// The default password matches the one WriteZip encrypts with; the name picks which zip in
		/// the resources folder is opened.
		/// </summary>
		private static ResourceScrText Open(string password = Password, string name = "RES") =>
			new ResourceScrText(new ProjectName(name), TestProject.Ann, new PasswordProvider(password));

		[Fact]
		public void ZippedResourceReadsVerseAndSettingsAndRefusesWriting()
		{
			using (new TestProject())
			{
				WriteZip("RES.p8z", Files());
				ScrText scrText = Open();

				// Verse 1:2 of the test Genesis, read through the resource project's own
				// versification.
				Assert.Equal("The earth.", scrText.Parser.GetVerseText(new VerseRef(1, 1, 2, scrText.Settings.Versification)).Trim());
				Assert.Equal("Resource Bible", scrText.FullName);
				Assert.Equal(Id, scrText.Guid.ToString());
				Assert.True(scrText.IsResourceProject);
				Assert.False(scrText.Settings.Editable);
				Assert.Throws<AttemptedResourceWritingException>(() => scrText.PutText(1, 1, false, "\\c 1\r\n\\v 1 New.\r\n", null));
				// Both ways of making the resource editable are refused.
				Assert.Throws<SafetyCheckException>(() => scrText.Settings.Editable = true);
				Assert.Throws<SafetyCheckException>(() => scrText.Settings.SetSetting("Editable", "T"));
				Assert.Equal(TestProject.Genesis, scrText.GetText(new VerseRef(1, 1, 0), false, false));
			}
		}

		[Fact]
		public void InstalledResourcesJoinCollectionOnlyWithPasswordProvider()
		{
			using (new TestProject())
			{
				string zip = WriteZip("RES.p8z", Files());
				WriteZip("XRS.xml1z", Files("XRS", dblNames: false));
				// Initialized without a password provider, the collection lists no resources, yet
				// leaves the zip in place.
				ScrTextCollection.Initialize(ScrTextCollection.SettingsDirectory);
				Assert.DoesNotContain(ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible), s => s.IsResourceProject);
				Assert.True(File.Exists(zip));

				ScrTextCollection.Initialize(ScrTextCollection.SettingsDirectory, new PasswordProvider(Password));
				Assert.Equal(new[] { "RES", "XRS" }, ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible)
					.Where(s => s.IsResourceProject).Select(s => s.Name));
			}
		}

		[Fact]
		public void WrongPasswordRefusesAndDeletesResource()
		{
			using (new TestProject())
			{
				string path = WriteZip("RES.p8z", Files());
				// A wrong password reports the resource as corrupted and deletes its zip.
				var error = Assert.Throws<ProjectLoadException>(() => Open("wrong"));
				Assert.Equal(UnsupportedReason.Corrupted, error.Reason);
				Assert.False(File.Exists(path));
			}
		}

		[Fact]
		public void UnencryptedEntryInProtectedResourceIsRefused()
		{
			using (new TestProject())
			{
				WriteZip("RES.p8z", Files(), "01GENRES.SFM");
				ScrText scrText = Open();
				// Opening succeeds, but the book entry stored without encryption is refused when
				// read, with FileNotFoundException.
				Assert.Throws<FileNotFoundException>(() => scrText.GetText(new VerseRef(1, 1, 0), false, false));
			}
		}

		[Fact]
		public void DBLMetadataIsReadFromZip()
		{
			using (new TestProject())
			{
				WriteZip("RES.p8z", Files());
				var dbl = ((ResourceProjectFileManager)Open().FileManager).DBLResourceSettings;
				Assert.Equal(Id, dbl.Id.ToString());
				Assert.Equal(3, dbl.Revision);
				Assert.Equal("eng", dbl.LanguageIso639_3);
				Assert.Equal("1a2b", dbl.PermissionsChecksum);
			}
		}

		[Fact]
		public void IntegrityCheckFailsOnBadRevisionOnlyWhenSettingsRequireIt()
		{
			using (new TestProject())
			{
				// Revision 0 fails the integrity check when Settings.xml requires it; RE2, with
				// the check off, opens with the same revision.
				WriteZip("RES.p8z", Files(revision: "0"));
				Assert.Throws<DBLSettingsIntegrityCheckException>(() => Open());

				WriteZip("RE2.p8z", Files(revision: "0", requiresDBLCheck: false));
				Assert.Equal("Resource Bible", Open(name: "RE2").FullName);
			}
		}

		[Fact]
		public void MissingDBLMetadataFailsIntegrityCheck()
		{
			using (new TestProject())
			{
				Dictionary<string, string> files = Files();
				// Without the permissions checksum entry the resource cannot be opened.
				files.Remove(".dbl/permissions-checksum/1a2b");
				WriteZip("RES.p8z", files);
				Assert.Throws<FileNotFoundException>(() => Open());
			}
		}

		[Fact]
		public void XmlResourceIsReadAndNamedByShortNameWithoutFullName()
		{
			using (new TestProject())
			{
				WriteZip("XRS.xml1z", Files("XRS", dblNames: false));
				// An XML resource is opened by short name and reads the same zip format from its
				// ".xml1z" file.
				var scrText = new XmlResourceScrText("XRS", TestProject.Ann, new PasswordProvider(Password));

				Assert.Equal("In the beginning.", scrText.Parser.GetVerseText(new VerseRef(1, 1, 1, scrText.Settings.Versification)).Trim());
				Assert.Equal("XRS", scrText.FullName);
				Assert.Throws<AttemptedResourceWritingException>(() => scrText.FileManager.WriteAllText("x.txt", "x"));
			}
		}
	}
}
