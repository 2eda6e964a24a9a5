/*
 * Loads auto-replace entries from text lines, then checks how invisible characters are wrapped in
 * marking spans and how typed U+ codes are replaced by those marked characters.
 */
using System.Collections.Generic;
using System.Linq;
using PtxUtils.AutoReplace;
using Xunit;

namespace Tests.PtxUtils
{
	public class AutoReplaceEntryTests
	{
		private static List<AutoReplaceEntry> Entries()
		{
			// Fields are separated by "-->" as code, name, unicode, character and shortcut; the
			// comment line and the blank line yield no entry.
			return AutoReplaceEntry.LoadFromLines(new[]
			{
				"# code-->name-->unicode-->char-->shortcut",
				"U+E083-->No-Break Space-->U+00A0-->\u00A0-->~",
				"",
				"U+E091-->Zero-Width Joiner-->U+200D-->\u200D-->\\u200d",
			});
		}

		[Fact]
		public void LoadFromLines_SkipsCommentsAndReadsFields()
		{
			var entries = Entries();
			Assert.Equal(2, entries.Count);
			Assert.Equal("U+E083", entries[0].Code);
			Assert.Equal("No-Break Space", entries[0].Name);
			Assert.Equal('\u00A0', entries[0].UnicodeChar);
			Assert.Equal("~", entries[0].ReplaceVal);
			Assert.Equal("\u200D", entries[1].ReplaceVal);
		}

		[Fact]
		public void MarkWhiteSpaceInText_WrapsEachInvisibleChar()
		{
			var entries = Entries();
			string text = "a\u00A0b\u200Dc";
			Assert.Equal("a<span class='autoReplace autoReplace_E083'>\u00A0</span>b" +
				"<span class='autoReplace autoReplace_E091'>\u200D</span>c",
				AutoReplaceEntry.MarkWhiteSpaceInText(entries, text, false));
			Assert.StartsWith("<span>a", AutoReplaceEntry.MarkWhiteSpaceInText(entries, text, true));
		}

		[Fact]
		public void ReplaceWhiteSpaceInText_ReplacesCodesAndKeepsUnknownOnes()
		{
			var entries = Entries();
			Assert.Equal("<span>x<span class='autoReplace autoReplace_E083'>\u00A0</span>y U+1234</span>",
				AutoReplaceEntry.ReplaceWhiteSpaceInText(entries, "xu+00a0y U+1234", true));
			Assert.Equal("<span class='autoReplace autoReplace_E091'>\u200D</span>",
				AutoReplaceEntry.ReplaceWhiteSpaceInText(entries, "U+200D", false));
		}
	}
}
