/*
 * Tests of the lower-level USFM rules the jobs depend on. They cover normalizing text and
 * tokenizing attributes and milestones. They also check how unknown and unmatched markers appear
 * in USX, that conversion refuses a mismatched book id, and how parser state finds the verse
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Paratext.Data;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Usfm
{
	/// <summary>
	/// The rules the jobs rest on: tokenizing and normalizing, attribute syntax, unknown and
	/// unmatched markers, and the book id check of the USX conversion.
	/// </summary>
	[Collection("ProjectModel")]
	public class UsfmRulesTests
	{
		[Fact]
		public void NormalizingPutsParagraphsAndVersesOnTheirOwnLinesAndKeepsTheText()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// The input has doubled spaces, a bare \n line end, and \c, \p and \v on one line.
				string normal = UsfmToken.NormalizeUsfm(scrText, 1, "\\id GEN  x\n\\c 1 \\p \\v 1 One   two \\f + \\ft n\\f*  three\r\n\\v 2 Four");
				// Runs of spaces become one, line ends become CRLF, and \c, \p and \v each start a
				// line, while the footnote stays inline.
				Assert.Equal("\\id GEN x\r\n\\c 1\r\n\\p\r\n\\v 1 One two \\f + \\ft n\\f* three\r\n\\v 2 Four", normal);
				// Normalizing is idempotent.
				Assert.Equal(normal, UsfmToken.NormalizeUsfm(scrText, 1, normal));
			}
		}

		[Fact]
		public void AttributesTakeFullAndDefaultFormsAndWriteBack()
		{
			using (var project = new TestProject())
			{
				ScrStylesheet stylesheet = project.Open().DefaultStylesheet;
				// Both the full attribute form and the default form are present, along with a bar
				// inside \nd, which the assertions show stays plain text.
				List<UsfmToken> tokens = UsfmToken.Tokenize(stylesheet, "\\w grace|lemma=\"grace\" strong=\"G5485\"\\w* \\w gift|gift\\w* \\nd x|bad\\nd*");

				UsfmToken first = tokens[0];
				Assert.Equal("grace", first.GetAttribute("lemma"));
				Assert.Equal("G5485", first.GetAttribute("strong"));
				// The attribute list after "grace" is its own token.
				Assert.Equal(UsfmTokenType.Attribute, tokens[2].Type);
				// The default form "gift|gift" is read as the lemma attribute.
				Assert.Equal("gift", tokens.Where(t => t.Marker == "w" && t.Type == UsfmTokenType.Character).ElementAt(1).GetAttribute("lemma"));
				Assert.Contains(tokens, t => t.Type == UsfmTokenType.Text && t.Text == "x|bad");
				Assert.Equal("\\w grace|lemma=\"grace\" strong=\"G5485\"\\w* \\w gift|gift\\w* \\nd x|bad\\nd*",
					string.Concat(tokens.Select(t => t.ToUsfm(false, true))));
			}
		}

		[Fact]
		public void UnknownAndUnmatchedMarkersAreKeptAndMarkedInUsx()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				Assert.Equal(ScrStyleType.scUnknownStyle, scrText.DefaultStylesheet.GetTag("zz").StyleType);
				var usx = new XmlDocument();
				// The text has no \id line; the book code comes from the book number passed in.
				usx.LoadXml(UsfmToUsx.ConvertToXmlString(scrText, 1, "\\c 1\r\n\\p\r\n\\v 1 A \\zz odd\\zz* word\\nd*.", false));

				Assert.Equal("GEN", usx.SelectSingleNode("/usx/book/@code").Value);
				Assert.Equal("odd", usx.SelectSingleNode("//char[@style='zz' and @status='unknown']").InnerText);
				// The \nd* closer with no opener is kept as an unmatched element.
				Assert.NotNull(usx.SelectSingleNode("//para/unmatched[@marker='nd*']"));
			}
		}

		[Fact]
		public void UsxConversionRefusesBookIdOfAnotherBook()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// Book 1 is GEN, so an \id EXO line is refused.
				Assert.Throws<ArgumentException>(() => UsfmToUsx.ConvertToXmlString(scrText, 1, "\\id EXO\r\n\\c 1\r\n", true));
			}
		}

		[Fact]
		public void MilestonesAndVerseOffsetsFollowTheTokens()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, 1, "\\c 1 \\p \\v 1 He said \\qt-s |Jesus\\*Come\\qt-e\\* now.");
				UsfmToken start = tokens.Single(t => t.Type == UsfmTokenType.Milestone);
				// The bare value after the bar is taken as the milestone's who attribute.
				Assert.Equal("Jesus", start.GetAttribute("who"));
				Assert.Contains(tokens, t => t.Type == UsfmTokenType.MilestoneEnd && t.Marker == "qt-e");

				var state = new ScrParserState(scrText, new SIL.Scripture.VerseRef(1, 1, 0, scrText.Settings.Versification));
				int come = tokens.FindIndex(t => t.Text == "Come");
				state.UpdateState(tokens, come, false);
				Assert.Equal(1, state.VerseRef.VerseNum);
				// The offset counts from the verse marker up to the token "Come", not from the
				// start of the chapter.
				Assert.Equal("\\v 1 He said \\qt-s |Jesus\\*".Length, state.VerseOffset);
				Assert.True(state.IsVerseText);
			}
		}
	}
}
