/*
 * Checks the CSS text that the StringBuilder extensions append for font faces, for font details
 * and for markers on invisible characters.
 */
using System.Text;
using PtxUtils.CSS;
using Xunit;

namespace Tests.PtxUtils
{
	public class StringBuilderUtilsTests
	{
		[Fact]
		public void AppendCssFontFace_ListsLocalStylesRegularFirst()
		{
			string css = new StringBuilder().AppendCssFontFace("Test Font", new[] { "Test Font" }).ToString();
			Assert.Contains("font-family: \"Test Font\";", css);
			// The local sources try the plain name first, then its Regular, Normal and Bold style
			// names.
			Assert.Contains("src: local(\"Test Font\"), local(\"Test Font Regular\"), local(\"Test Font Normal\"), " +
				"local(\"Test Font Bold\");", css);
			// An empty font name appends nothing.
			Assert.Equal("", new StringBuilder().AppendCssFontFace("", new string[0]).ToString());
		}

		[Fact]
		public void AppendCssFontDetails_WritesFeaturesLanguageAndSize()
		{
			string css = new StringBuilder().AppendCssFontDetails("Charis", 12, "smcp=1,liga=0", "en").ToString();
			// The feature list "smcp=1,liga=0" becomes quoted tags, each followed by its value.
			Assert.Equal(" font-family:\"Charis\";\n -moz-font-feature-settings:\"smcp\" 1, \"liga\" 0;\n" +
				" -moz-font-language-override:\"en\";\n font-size:12pt;\n", css);
			Assert.Equal(" font-family:\"Charis\";\n", new StringBuilder().AppendCssFontDetails("Charis", null).ToString());
		}

		[Fact]
		public void AppendCssForWhitespace_UsesThePrefix()
		{
			string css = new StringBuilder().AppendCssForWhitespace("view").ToString();
			// The prefix replaces the PREFIX_ placeholder, giving selectors such as
			// .viewautoReplace.
			Assert.Contains(".viewautoReplace.autoReplace_E083:before", css);
			Assert.DoesNotContain("PREFIX_", css);
			Assert.Contains("font-family: \"SymChar\"", css);
		}
	}
}
