using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Feedback;
using Xunit;

namespace Tests.Network
{
	/// <summary>The assessments live in the settings folder of the shared project collection.</summary>
	[Collection("ProjectModel")]
	public class UserAssessmentTests
	{
		[Fact]
		public void LikesAndDislikesAreSavedAndReadBack()
		{
			var folder = Path.Combine(Path.GetTempPath(), "ua" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				ScrTextCollection.Initialize(folder);
				var manager = UserAssessmentManager.Get();

				manager.SetAssessment("Spell check", true);
				manager.SetAssessment("Parallel passages", false);
				manager.SetAssessment("Dropped feature", true);
				manager.SetAssessment("Dropped feature", null);
				manager.Save();

				var saved = UserAssessmentManager.ReadXmlFile<UserAssessmentManager.Assessments>(
					Path.Combine(folder, UserAssessmentManager.fileName));
				Assert.Equal(new[] { "Spell check:True", "Parallel passages:False" }, saved.ListInternal.Select(a => a.Key + ":" + a.Like));
				Assert.True(manager.GetAssessment("Spell check"));
				Assert.False(manager.GetAssessment("Parallel passages"));
				Assert.Null(manager.GetAssessment("Dropped feature"));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
