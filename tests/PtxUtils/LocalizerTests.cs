/*
 * With no translation loaded, Str returns the English it is given, with or without a key.
 */
using NetLoc;
using Xunit;

namespace Tests.PtxUtils
{
	public class LocalizerTests
	{
		[Fact]
		public void Str_GivesEnglishWithNoTranslationLoaded()
		{
			Assert.Equal("Em Space", Localizer.Str("AutoReplaceEntry_1", "Em Space"));
			Assert.Equal("(Team)", Localizer.Str("(Team)"));
		}
	}
}
