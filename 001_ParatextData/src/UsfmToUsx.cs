using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using JetBrains.Annotations;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data
{
	public static class UsfmToUsx
	{

		/// <summary>
		/// Matches the id line at the beginning of the USFM.
		/// </summary>
		private static readonly Regex findBookIdRegex = new Regex(@"^\s*\\id +(?<bookId>\w{3,3})\b", RegexOptions.Compiled);

		/// <summary>
		/// Use this to set the version number on the USX. This can be experimentally
		/// set (e.g. to (2,3) while writing code against USX 23.
		/// </summary>
		public static string UsxVersionNumber = "3.0";

		/// <summary>
		/// Converts a usfm for one book to  usx.
		/// NOTE: The data must start with a \id USFM code
		/// </summary>
		[NotNull]
		public static string ConvertToXmlString([NotNull] ScrText scrText, int bookNum, [NotNull] string usfm, bool forExport,
			[CanBeNull] string versionNumber = null)
		{
			string expectedBookId = Canon.BookNumberToId(bookNum);

			// NOTE: We've gotten some misc. bits of USFM that occur before the \id line.  They'd be discarded automatically
			//		 if we relied on catching the \id marker as a token when we hit the top of the while-loop in the
			//		 UsfmUsxParserSink constructor.  That exception handling is the basis for adding \id when needed, however,
			//		 and it would be complicated to favor the restoration of the book number over dealing with out-of-order
			//		 \id lines, so we'll just do the quick and dirty thing and insert a \id line in those cases where it's needed.
			var match = findBookIdRegex.Match(usfm);
			// With no \id line at all, one for bookNum is prepended so the parser has a book to
			// attach any leading material to.
			if (!match.Success)
			{
				usfm = $"\\id {expectedBookId}\r\n" + usfm;
			}
			else if (match.Groups["bookId"].Value != expectedBookId)
			{
				// A present but different id is treated as a caller error rather than silently
				// renumbered.
				throw new ArgumentException("bookNum does not match the \\id in the USFM.");
			}

			return ConvertToXmlString(scrText, scrText.ScrStylesheet(bookNum), usfm, forExport, versionNumber);
		}

		[NotNull]
		public static string ConvertToXmlString([NotNull] ScrText scrText, [NotNull] ScrStylesheet scrStylesheet, [NotNull] string usfm, bool forExport,
			[CanBeNull] string versionNumber = null)
		{
			// Leading whitespace is trimmed here but not in ConvertToXmlWriter, so the two paths
			// may tokenize a leading blank differently.
			List<UsfmToken> tokens = UsfmToken.Tokenize(scrStylesheet, usfm.TrimStart());
			return ConvertToXmlString(scrText, scrStylesheet, tokens, forExport, versionNumber);
		}

		[NotNull]
		public static XmlDocument ConvertToXmlDocument([NotNull] ScrText scrText, int bookNum, [NotNull] string usfm)
		{
			return ConvertToXmlDocument(scrText, scrText.ScrStylesheet(bookNum), usfm);
		}

		[NotNull]
		public static XmlDocument ConvertToXmlDocument([NotNull] ScrText scrText, [NotNull] ScrStylesheet scrStylesheet, [NotNull] string usfm, bool forExport = false)
		{
			XmlDocument result = new XmlDocument();
			// AppendChild builds nodes straight into the document; the writer must be flushed and
			// disposed before the document is complete.
			using (XmlWriter xmlw = result.CreateNavigator().AppendChild())
			{
				ConvertToXmlWriter(scrText, scrStylesheet, usfm, xmlw, forExport);
				xmlw.Flush();
			}

			return result;
		}

		public static void ConvertToXmlWriter([NotNull] ScrText scrText, int bookNum, [NotNull] string usfm, [NotNull] XmlWriter xmlw,
			bool forExport, [CanBeNull] string versionNumber = null)
		{
			ConvertToXmlWriter(scrText, scrText.ScrStylesheet(bookNum), usfm, xmlw, forExport, versionNumber);
		}

		public static void ConvertToXmlWriter([NotNull] ScrText scrText, [NotNull] ScrStylesheet scrStylesheet, [NotNull] string usfm,
			[NotNull] XmlWriter xmlw, bool forExport, [CanBeNull] string versionNumber = null)
		{
			List<UsfmToken> tokens = UsfmToken.Tokenize(scrStylesheet, usfm);
			ConvertToXmlWriter(scrText, scrStylesheet, tokens, xmlw, forExport, versionNumber);
		}

		public static void ConvertToXmlWriter([NotNull] ScrText scrText, [NotNull] ScrStylesheet scrStylesheet, [NotNull] List<UsfmToken> tokens,
			[NotNull] XmlWriter xmlw, bool forExport,	[CanBeNull] string versionNumber = null)
		{
			RunConverter(scrText, scrStylesheet, tokens, xmlw, forExport, versionNumber, false);
		}

		/// <summary>
		/// Process a USFM text and divide it into peripheral books. The resultant KeyValuePairs contain
		/// the id and USX for each book.
		/// </summary>
		public static IEnumerable<KeyValuePair<string,string>> ConvertPeripheralBook(ScrText scrText, ScrStylesheet styleSheet, string usfm)
		{
			var tokens = UsfmToken.Tokenize(styleSheet, usfm);
			// With no \id token there is nothing to split and the sequence is empty.
			int startBook = tokens.FindIndex(t => t.Type == UsfmTokenType.Book);
			if (startBook < 0)
				yield break;
			// A book with no \periph paragraph yields nothing, not even its front matter.
			int startPeriph = tokens.FindIndex(startBook + 1, 
				t => t.Type == UsfmTokenType.Paragraph && t.Marker == "periph");
			if (startPeriph < 0)
				yield break;
			// Monitor whether this is the format of the \id line. Presumed to be \id <id> <volume name>, but some current file contain \id <id> <volume> | <alt>
			int bookIdLength = (tokens[startBook + 1].Type == UsfmTokenType.Text ? 2 : 1);
			var periphTokens = new List<UsfmToken>();
			// Anything beyond the id header before the first \periph becomes one extra section
			// keyed by an empty id.
			if (startPeriph > startBook + bookIdLength)
			{
				// Material between the \id line and the first \periph is returned without an id.
				periphTokens.AddRange(tokens.GetRange(startBook, startPeriph - startBook));
				yield return new KeyValuePair<string, string>("",
					ConvertToXmlString(scrText, styleSheet, periphTokens, true, UsxVersionNumber));
			}
			// Each \periph runs up to the next \periph or the end of tokens; the id header is
			// copied to the front of every section so each converts as a standalone book.
			do
			{
				int endPeriph = tokens.FindIndex(startPeriph + 1, 
					t => t.Type == UsfmTokenType.Paragraph && t.Marker == "periph");
				if (endPeriph < 0)
					endPeriph = tokens.Count;
				// periphTokens is reused across iterations, so it must be cleared before each
				// section is built.
				periphTokens.Clear();
				periphTokens.AddRange(tokens.GetRange(startBook, bookIdLength));
				for (int i = startPeriph; i < endPeriph; i++)
					periphTokens.Add(tokens[i]);
				// Passes bookIdLength so the section's \periph token and its title text are found
				// right after the copied header.
				yield return ConvertPeripheralSection(scrText, styleSheet, periphTokens, bookIdLength);
				startPeriph = endPeriph;
			} while (startPeriph < tokens.Count);
		}

		private static string ConvertToXmlString([NotNull] ScrText scrText, [NotNull] ScrStylesheet scrStylesheet,
			List<UsfmToken> tokens, bool forExport, string versionNumber)
		{
			XmlWriter xmlw;
			var sw = CreateStringWriter(out xmlw);
			ConvertToXmlWriter(scrText, scrStylesheet, tokens, xmlw, forExport, versionNumber);
			xmlw.Flush();
			return sw.ToString();
		}

		/// <summary>
		/// Given a set of tokens that contain a peripheral section, produce a key-value pair that contains the id of the section as the
		/// key and the converted USX as the value.
		/// </summary>
		private static KeyValuePair<string, string> ConvertPeripheralSection([NotNull] ScrText scrText, [NotNull] ScrStylesheet styleSheet,
			List<UsfmToken> periphTokens, int bookIdLength)
		{
			// This is the \periph token, which sits just past the copied id header.
			UsfmToken periphToken = periphTokens[bookIdLength];
			// Indexing bookIdLength + 1 assumes each section has at least one token after \periph.
			UsfmToken periphTextToken = periphTokens[bookIdLength + 1];
			if (periphTextToken.Type == UsfmTokenType.Text)
			{
				// combine the id and the alt as attributes in the id token
				var attributes = "";
				string tokenText = periphTextToken.Text;
				// Text "Title|id=\"intro\"" splits into attributes id="intro" plus alt="Title"; a
				// bar at index 0 is not treated as a separator.
				int idx = tokenText.IndexOf('|');
				if (idx > 0)
				{
					attributes = tokenText.Substring(idx + 1);
					tokenText = tokenText.Substring(0, idx);
				}

				attributes = attributes + " alt=\"" + tokenText + "\"";
				string newAttributes = null;
				// The title text is removed only if the attributes parse, so it is never lost on
				// bad input.
				if (periphToken.SetAttributes(attributes, Enum<AttributeName>.Null, ref newAttributes, false))
					periphTokens.RemoveAt(bookIdLength + 1);
			}
			XmlWriter xmlw;
			var sw = CreateStringWriter(out xmlw);

			RunConverter(scrText, styleSheet, periphTokens, xmlw, true, UsxVersionNumber, true);
			xmlw.Flush();
			// Sections with no id attribute are keyed "unknown", so several such sections share a
			// key.
			string id = periphToken.GetAttribute("id");
			if (string.IsNullOrEmpty(id))
				id = "unknown";
			return new KeyValuePair<string, string>(id, sw.ToString());
		}

		private static void RunConverter(ScrText scrText, [NotNull] ScrStylesheet scrStylesheet, List<UsfmToken> tokens,
			[NotNull] XmlWriter xmlw, bool forExport,	string versionNumber, bool peripheralExport)
		{
			var parserSink = new UsxUsfmParserSink(xmlw, forExport, peripheralExport);
			var parser = new UsfmParser(scrText, scrStylesheet, tokens, new UsfmParserState(scrText, scrStylesheet),
				parserSink, false);
			// The sink needs the parser to read state during callbacks, so it is wired after both
			// exist.
			parserSink.Parser = parser;

			xmlw.WriteStartElement("usx");
			if (string.IsNullOrEmpty(versionNumber))
			{
				versionNumber = UsxVersionNumber;
			}
			xmlw.WriteAttributeString("version", versionNumber);

			while (parser.ProcessToken())
				continue;
			// CloseAll then EndChapter flush any open paragraphs, notes and chapter markers before
			// the root is closed.
			parser.CloseAll();
			parserSink.EndChapter(false);
			// Peripheral export opens one extra element inside usx, so one more close is needed to
			// balance it.
			if (peripheralExport)
			{
				xmlw.WriteEndElement();
			}
			xmlw.WriteEndElement();
		}

		private static StringWriter CreateStringWriter(out XmlWriter xmlw)
		{
			var stringWriter = new StringWriter();
			// No XML declaration is written, since a StringWriter would report UTF-16 and disagree
			// with the Encoding setting.
			var settings = new XmlWriterSettings
			{
				Indent = true,
				Encoding = Encoding.UTF8,
				OmitXmlDeclaration = true,
				NewLineChars = "\r\n"
			};

			xmlw = XmlWriter.Create(stringWriter, settings);
			return stringWriter;
		}
	}
}
