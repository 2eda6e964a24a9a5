using System;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Plugins;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.PluginInterfaces;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Plugins
{
	/// <summary>A project's quotation marks as a plug-in reads them from its language.</summary>
	[Collection("ProjectModel")]
	public sealed class QuotationMarkTests : IDisposable
	{
		private readonly TestProject project = new TestProject();
		private readonly ScrText scrText;

		public QuotationMarkTests()
		{
			scrText = project.Open();
		}

		public void Dispose()
		{
			project.Dispose();
		}

		/// <summary>The language a plug-in gets (the wrapper is internal to the library).</summary>
		private IProjectLanguage Language() => (IProjectLanguage)Activator.CreateInstance(
			typeof(Host).Assembly.GetType("Paratext.Data.Plugins.ScrLanguageWrapper"), scrText.Language);

		[Fact]
		public void QuotationMarksAreReadThroughTheProjectLanguage()
		{
			scrText.Settings.SetSetting("QuotationMarks", "«|“ »|”");
			scrText.Settings.SetSetting("QuotationContinuer", "»|“");
			scrText.Settings.SetSetting("InnerQuotationMarks", "‹ ›");
			scrText.Settings.SetSetting("QuotationCloserClosesAllLevels", "T");

			IQuotationMarkInfo info = Language().QuotationMarkInfo;

			Assert.Equal(new[] { "« » »", "‹ › ‹" }, info.PrimaryLevels.Select(l => l.Opener + " " + l.Closer + " " + l.Continuer));
			// The inner level has no alternate, so only the outer level's is listed.
			Assert.Equal(new[] { "“ ” “" }, info.AlternateLevels.Select(l => l.Opener + " " + l.Closer + " " + l.Continuer));
			Assert.True(info.FirstLevelCloserClosesAllLevels);
			Assert.True(info.IsContinuerRequired("p", "p"));
			// After an implicit chapter heading the quotation is not continued.
			Assert.False(info.IsContinuerRequired("p", null));

			scrText.Settings.SetSetting("QuotationMarks", QuoteMarks.NoQuotesSet);
			scrText.Settings.SetSetting("InnerQuotationMarks", null);
			info = Language().QuotationMarkInfo;
			Assert.Empty(info.PrimaryLevels);
			Assert.False(info.IsContinuerRequired("p", "p"));
		}

		[Theory]
		[InlineData("“", "‘ ’")]
		[InlineData("“ ”", "“ ”")]
		public void InvalidQuotationMarksAreRefused(string quotes, string innerQuotes)
		{
			scrText.Settings.SetSetting("QuotationMarks", quotes);
			scrText.Settings.SetSetting("InnerQuotationMarks", innerQuotes);

			Assert.Throws<InvalidQuoteSettingsException>(() => new QuotationMarkInfo(scrText.Settings, true, false));
			// The plug-in gets no quotation mark information rather than an error.
			Assert.Null(Language().QuotationMarkInfo);
		}
	}
}
