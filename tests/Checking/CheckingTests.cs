/*
 * Tests the checking data kept with a fresh TestProject: error message denials that outlive saving
 * and reloading and can be removed, checking statuses whose stored text hash decides which books
 * FormatErrors lists per check, and a licence file whose reading fails with a type-initialization
 * error. Sharing the ProjectModel collection keeps these tests from running in parallel with one
 * another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Paratext.Data;
using Paratext.Data.Checking;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Checking
{
	[Collection("ProjectModel")]
	public class CheckingTests
	{
		[Fact]
		public void DenialIsKeptAfterReloadAndCanBeRemoved()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				var vref = new VerseRef("GEN 1:2", scrText.Settings.Versification);
				ErrorMessageDenials denials = ErrorMessageDenials.Get(scrText);
				denials.AddDenial(MessageId.UnknownUseMsgText, vref, "Repeated word", "the the");
				denials.Save();

				// Dropping the cached project files makes the reopened project load the denials
				// again, so the assertion below rests on what Save wrote.
				PersistedProjectFile.ClearCacheForProject(scrText);
				denials = ErrorMessageDenials.Get(project.Open());
				Assert.True(denials.IsDenied(MessageId.UnknownUseMsgText, vref, "Repeated word", "the the"));
				// An unknown id is told apart by its message text.
				Assert.False(denials.IsDenied(MessageId.UnknownUseMsgText, vref, "Other message", "the the"));

				denials.RemoveDenial(MessageId.UnknownUseMsgText, vref, "Repeated word", "the the");
				Assert.False(denials.IsDenied(MessageId.UnknownUseMsgText, vref, "Repeated word", "the the"));
			}
		}

		[Fact]
		public void DenialOfKnownMessageIdIgnoresMessageText()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				var vref = new VerseRef("GEN 1:1", scrText.Settings.Versification);
				// A named id matches by id and verse alone: new wording is still denied, while GEN
				// 1:2 or an empty VerseRef is not.
				var id = new Enum<MessageId>("RepeatedWord");
				ErrorMessageDenials denials = ErrorMessageDenials.Get(scrText);
				denials.AddDenial(id, vref, "Old wording", "x");
				Assert.True(denials.IsDenied(id, vref, "New wording", "x"));
				Assert.False(denials.IsDenied(id, new VerseRef("GEN 1:2", scrText.Settings.Versification), "Old wording", "x"));
				Assert.False(denials.IsDenied(id, new VerseRef(), "Old wording", "x"));
			}
		}

		[Fact]
		public void ChangedBookIsListedAsNeedingCheckAgain()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				var messages = new Dictionary<Enum<CheckType>, string> { { CheckType.Marker, "Markers:" } };
				CheckingStatuses statuses = CheckingStatuses.Get(scrText);
				// The stored hash is taken from Genesis as it stands now, so with the other values
				// at zero the book needs no new check and FormatErrors lists nothing.
				statuses.PutCheckingStatus(new CheckingStatus("GEN", CheckType.Marker.ToString(),
					StringUtils.FindHashHex(scrText.GetText(1), 0), 0, 0));
				Assert.Empty(CheckingStatuses.FormatErrors(scrText, new BookSet(1), messages));

				// Appending a verse changes the text, so its hash no longer matches the stored one
				// and Genesis is listed again under the Markers heading.
				File.AppendAllText(scrText.BookFilePath(1), "\\v 3 More.\r\n");
				Assert.Equal(new[] { "Markers: Genesis" }, CheckingStatuses.FormatErrors(scrText, new BookSet(1), messages));
			}
		}

		[Fact]
		public void BookWithErrorsOrNoStatusNeedsCheckAndStatusSurvivesReload()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				CheckingStatuses statuses = CheckingStatuses.Get(scrText);
				// Although Genesis' hash matches, the 2 still lists it; Exodus has no status, and
				// no book has a Numbers status, so both headings name both books.
				statuses.PutCheckingStatus(new CheckingStatus("GEN", CheckType.Marker.ToString(),
					StringUtils.FindHashHex(scrText.GetText(1), 0), 2, 0));
				statuses.Save();
				PersistedProjectFile.ClearCacheForProject(scrText);

				var messages = new Dictionary<Enum<CheckType>, string> { { CheckType.Marker, "Markers:" }, { CheckType.Numbers, "Numbers:" } };
				Assert.Equal(new[] { "Markers: Genesis, Exodus", "Numbers: Genesis, Exodus" },
					CheckingStatuses.FormatErrors(project.Open(), new BookSet("GEN EXO"), messages));
			}
		}

		[Fact]
		public void LicenceOfProjectWithLicenseFileIsRefusedAtStrippedKey()
		{
			using (var project = new TestProject())
			{
				File.WriteAllText(Path.Combine(project.Dir, ProjectLicense.licenseFileName),
					"{\"signature\":\"AAAA\",\"licensedToParatextId\":\"" + project.Id + "\",\"type\":\"translator\"}");
				var e = Assert.Throws<TypeInitializationException>(() => new ProjectLicense(project.Open()));
				Assert.IsAssignableFrom<CryptographicException>(e.InnerException);
			}
		}
	}
}
