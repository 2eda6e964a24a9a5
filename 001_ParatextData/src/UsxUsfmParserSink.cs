using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Paratext;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data
{
	/// ------------------------------------------------------------------------------------
	/// <summary>
	/// This class generates a XML representation of USFM markup.
	/// </summary>
	/// <remarks>Ported from the original UsxUsfmParserClient c++ class originally used in
	/// DBL publishing and export of translated text to SFM format.</remarks>
	/// ------------------------------------------------------------------------------------
	internal class UsxUsfmParserSink : UsfmParserSink
	{
		#region Data members
		private readonly XmlWriter xml;
		private readonly bool forExport;
		private readonly bool peripheralExport;
		// This is the VerseRef of the last "verse" element we wrote out (e.g., "GEN 1:1"),
		// and could be null if we're not currently within a verse element.
		private string lastVerseRef;
		// This is same thing as for lastVerseRef, but for chapters. There's only 1 instance,
		// but we handle in essentially the same way as the verse handling for consistency.
		private string lastChapter;

		/// <summary>
		/// Representation of the UsfmParser state at the last chapter or verse character
		/// in a book that was encountered. Initially null. For generating XML
		/// used in PT export, we need to know if there is any follow-on verse text at
		/// the end of a paragraph so that we can tell if we need to end the verse with
		/// an <eid flag or not. This is used as part of the logic for EndVerse, called
		/// for each new paragraph after the first.
		/// </summary>
		private UsfmParser lookAheadParser;
		// Copy of the parser's state (a little redundant)...
		internal UsfmParser Parser;
		private readonly Dictionary<string, string> exportFigureAttrs = new Dictionary<string, string>
		{
			{ "src", "file" }
		};
		#endregion

		#region Constructor
		/// ----------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="UsxUsfmParserSink"/> class.
		/// </summary>
		/// <param name="xml">The resulting XML</param>
		/// <param name="forExport">if set to <c>true</c> it's for export, else it's for
		/// something like block display.</param>
		/// <param name="peripheralExport"></param>
		/// ----------------------------------------------------------------------------------------
		public UsxUsfmParserSink(XmlWriter xml, bool forExport, bool peripheralExport)
		{
			this.xml = xml;
			this.forExport = forExport;
			this.peripheralExport = peripheralExport;
		}
		#endregion

		#region Overrides of UsfmParserSink
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartPara(UsfmParserState state, string marker, bool unknown,
			NamedAttribute[] namedAttributes)
		{
			// In peripheral export a periph paragraph becomes a periph element carrying its id and
			// alt attributes; EndPara skips the matching close, so that element stays open after
			// the paragraph ends.
			if (peripheralExport && marker == @"periph")
			{
				xml.WriteStartElement("periph");
				string id = UsfmToken.GetAttribute(namedAttributes, new Enum<AttributeName>("id"));
				string alt = UsfmToken.GetAttribute(namedAttributes, new Enum<AttributeName>("alt"));
				xml.WriteAttributeString("id", id);
				xml.WriteAttributeString("alt", alt);
				return;
			}

			xml.WriteStartElement("para");
			xml.WriteAttributeString("style", marker);
			if (unknown)
				xml.WriteAttributeString("status", "unknown");
			// In export, a paragraph opened inside a verse records that verse in vid, so a verse
			// that continues across a paragraph break can still be located.
			if (forExport && lastVerseRef != null)
				xml.WriteAttributeString("vid", lastVerseRef);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartNote(UsfmParserState state, string marker, string caller,
			string category, bool closed)
		{
			xml.WriteStartElement("note");
			xml.WriteAttributeString("caller", caller);
			xml.WriteAttributeString("style", marker);
			if (category != null)
				xml.WriteAttributeString("category", category);
			if (!closed)
				xml.WriteAttributeString("closed", "false");
		}

		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartBook(UsfmParserState state, string marker, string code)
		{
			xml.WriteStartElement("book");
			xml.WriteAttributeString("code", code);
			xml.WriteAttributeString("style", marker);
		}
		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Called when parsing encounters a chapter number.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public override void Chapter(UsfmParserState state, string number, string marker,
			string altNumber, string pubNumber)
		{
			// Any open chapter is closed before the new chapter milestone is written;
			// EndChapter(false) always writes the eid, with no look-ahead.
			EndChapter(false);
			xml.WriteStartElement("chapter");
			xml.WriteAttributeString("number", number);
			xml.WriteAttributeString("style", marker);
			if (altNumber != null)
				xml.WriteAttributeString("altnumber", altNumber);
			if (pubNumber != null)
				xml.WriteAttributeString("pubnumber", pubNumber);
			if (forExport)
			{
				// Chapter milestone ids take the form book code, a space, then chapter number,
				// e.g. "GEN 3"; EndChapter writes the matching eid from this value.
				lastChapter = state.VerseRef.Book + " " + state.VerseRef.Chapter;
				xml.WriteAttributeString("sid", lastChapter);
			}
			// Chapter and verse are written as empty milestone elements with sid and eid
			// attributes rather than as containers, so they can cross paragraph boundaries.
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// This method can be called for either a verse number or a verse bridge.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public override void Verse(UsfmParserState state, string number, string marker,
			string altNumber, string pubNumber)
		{
			// Starting a new verse always closes the previous one first, so sid and eid pairs
			// never overlap.
			EndVerse(false);

			xml.WriteStartElement("verse");
			xml.WriteAttributeString("number", number);
			xml.WriteAttributeString("style", marker);
			if (altNumber != null)
				xml.WriteAttributeString("altnumber", altNumber);
			if (pubNumber != null)
				xml.WriteAttributeString("pubnumber", pubNumber);
			if (forExport)
			{
				// The verse id is the full reference text, e.g. "GEN 1:1", and becomes the eid
				// when the verse is closed.
				lastVerseRef = state.VerseRef.ToString();
				xml.WriteAttributeString("sid", lastVerseRef);
			}
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndBook(UsfmParserState state, string marker)
		{
			xml.WriteEndElement();
		}

		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndPara(UsfmParserState state, string marker)
		{
			if (peripheralExport && marker == @"periph")
				return;

			// The verse milestone has to be resolved before the para element closes, so any eid
			// lands inside this paragraph; the look-ahead may leave the verse open when its text
			// continues in the next paragraph.
			EndVerse(true);
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndChar(UsfmParserState state, string marker,
			NamedAttribute[] attributes)
		{
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndNote(UsfmParserState state, string marker)
		{
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndTable(UsfmParserState state)
		{
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndRow(UsfmParserState state, string marker)
		{
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndCell(UsfmParserState state, string marker)
		{
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void Text(UsfmParserState state, string text)
		{
			xml.WriteString(text);
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartTable(UsfmParserState state)
		{
			xml.WriteStartElement("table");
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartRow(UsfmParserState state, string marker)
		{
			xml.WriteStartElement("row");
			xml.WriteAttributeString("style", marker);
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartCell(UsfmParserState state, string marker, string align,
			int colspan)
		{
			xml.WriteStartElement("cell");
			xml.WriteAttributeString("style", marker);
			xml.WriteAttributeString("align", align);
			if (colspan > 0)
				xml.WriteAttributeString("colspan", colspan.ToString());
		}

		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartChar(UsfmParserState state, string markerWithoutPlus, bool closed,
			bool unknown, NamedAttribute[] namedAttributes)
		{
			var linkAttrs = AttributeName.LinkReference;
			string elementName = "char";

			// A closed character style inside a figure with at least one attribute is written
			// as a figure element; otherwise it stays a char.
			if (state.IsFigure && closed && namedAttributes != null
				&& namedAttributes.Length > 0)
			{
				elementName = "figure";
			}
			else if (!forExport && closed &&
					 UsfmToken.GetAttribute(namedAttributes, linkAttrs) != "")
			{
				elementName = "link";
			}

			xml.WriteStartElement(elementName);
			xml.WriteAttributeString("style", markerWithoutPlus);
			if (unknown)
				xml.WriteAttributeString("status", "unknown");
			if (!closed)
				xml.WriteAttributeString("closed", "false");

			// With no attributes there is nothing more to write, and MakeAttributesUnique is never
			// called with an empty array.
			if (namedAttributes == null || namedAttributes.Length == 0)
				return;

			// Remove duplicate attributes so that the XML will parse properly.
			var attrs = namedAttributes.Length > 1
				? MakeAttributesUnique(namedAttributes) : namedAttributes;

			if (forExport && elementName == "figure")
			{
				foreach (NamedAttribute attr in attrs)
				{
					// Export renames figure attributes through exportFigureAttrs (src becomes
					// file); names not in the map are written unchanged.
					exportFigureAttrs.TryGetValue(attr.Name.ToString(), out var name);
					xml.WriteAttributeString(name ?? attr.Name.ToString(), attr.Value);
				}

				return;
			}

			foreach (NamedAttribute attr in attrs)
				xml.WriteAttributeString(attr.Name.ToString(), attr.Value);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void Unmatched(UsfmParserState state, string marker)
		{
			xml.WriteStartElement("unmatched");
			xml.WriteAttributeString("marker", marker);
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void Ref(UsfmParserState state, string marker, string display,
			string target)
		{
			xml.WriteStartElement("ref");
			xml.WriteAttributeString("loc", target);
			xml.WriteString(display);
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void StartSidebar(UsfmParserState state, string marker, string category,
			bool closed)
		{
			xml.WriteStartElement("sidebar");
			xml.WriteAttributeString("style", marker);
			if (category != null)
				xml.WriteAttributeString("category", category);
			if (!closed)
				xml.WriteAttributeString("closed", "false");
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void EndSidebar(UsfmParserState state, string marker)
		{
			xml.WriteEndElement();
		}
		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void OptBreak(UsfmParserState state)
		{
			xml.WriteElementString("optbreak", null);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary/>
		/// ------------------------------------------------------------------------------------
		public override void Milestone(UsfmParserState state, string marker,
			bool startMilestone, NamedAttribute[] namedAttributes)
		{
			xml.WriteStartElement("ms", null);
			xml.WriteAttributeString("style", marker);
			// The start or end status is written only for display output; export writes the
			// milestone style and attributes alone.
			if (!forExport)
				xml.WriteAttributeString("status", startMilestone ? "start" : "end");
			if (namedAttributes != null)
				foreach (NamedAttribute attr in namedAttributes)
					xml.WriteAttributeString(attr.Name.ToString(), attr.Value);
			xml.WriteEndElement();
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Ends a chapter, unless there is unpublished text before the start of the next verse or chapter
		/// (and we are exporting... otherwise, this is not important). The logic allows USFM markup to be
		/// 'invisible' or handled by the usfmstylesheet for publishing according to the marker category.
		/// So we need to enumerate the following text or markup tags until we either hit a publishable text
		/// tag or hit the start of our next chapter, at which point we'd know the current chapter could
		/// end without leaving unpublishable text.
		/// </summary>
		/// <param name="endOfPara">
		/// <c>true</c> if this call is from EndPara, <c>false</c> if this call is from a new Chapter start
		/// </param>
		internal void EndChapter(bool endOfPara)
		{
			// Without export or an open chapter there is no sid to close, so nothing is written.
			if (forExport && lastChapter != null)
			{
				if (endOfPara)
				{
					// The look-ahead parser is synced to the main parser's current position so
					// scanning ahead never moves the main parse.
					ResetLookAheadParser();
					// We should not end the chapter if the parser finds verse text (as we would have had a p paragraph or similar
					// which has at least one verse).
					while (lookAheadParser.ProcessToken())
					{
						// Reaching the next chapter means no publishable verse text remains in
						// this one, so the chapter is closed.
						if (lookAheadParser.Token.Type == UsfmTokenType.Chapter)
							break;
						if (lookAheadParser.Token.Type == UsfmTokenType.Text)
						{
							// Only vernacular text that is published, outside notes, and inside a
							// verse-text paragraph keeps the chapter open; headings and notes do
							// not.
							if (lookAheadParser.State.IsPublishableVernacular &&
								lookAheadParser.State.NoteTag == null && lookAheadParser.State.ParaTag != null &&
								lookAheadParser.State.ParaTag.TextType == ScrTextType.scVerseText)
							{
								return;
							}
						}
					}
				}
				xml.WriteStartElement("chapter");
				xml.WriteAttributeString("eid", lastChapter);
				xml.WriteEndElement();
				// Clearing the id makes later calls do nothing until the next Chapter sets a new
				// sid.
				lastChapter = null;
			}
		}

		private void EndVerse(bool endOfPara)
		{
			if (forExport && lastVerseRef != null)
			{
				if (endOfPara)
				{
					ResetLookAheadParser();
					// We should not end the verse if the parser finds anything except another text token. If it does, we
					// should end the verse, but if only text is left, we sould not end the verse because we probably had a
					// new paragraph marker inside a verse. e.g. we used \nb for a new verse instead of \v, plain text styles are also
					// very common to be used as paragraph continuation.
					while (lookAheadParser.ProcessToken())
					{
						// The next chapter or verse marker ends the scan, and the current verse is
						// then closed at this paragraph end.
						if (lookAheadParser.Token.Type == UsfmTokenType.Chapter ||
							lookAheadParser.Token.Type == UsfmTokenType.Verse)
						{
							break;
						}
						if (lookAheadParser.Token.Type == UsfmTokenType.Text)
						{
							// Publishable verse text before the next marker means the verse
							// carries on into the next paragraph, so no eid is written here.
							if (lookAheadParser.State.IsPublishableVernacular &&
								lookAheadParser.State.NoteTag == null && lookAheadParser.State.ParaTag != null &&
								lookAheadParser.State.ParaTag.TextType == ScrTextType.scVerseText)
							{
								return;
							}
						}
					}
				}
				xml.WriteStartElement("verse");
				xml.WriteAttributeString("eid", lastVerseRef);
				xml.WriteEndElement();
				// Clearing the id stops a second eid and stops later paragraphs from getting a
				// vid.
				lastVerseRef = null;
			}
		}

		private void ResetLookAheadParser()
		{
			// The look-ahead parser is created from Parser the first time and reused afterwards;
			// Parser has to be set before any export paragraph or chapter closes.
			if (lookAheadParser == null)
				lookAheadParser = new UsfmParser(Parser, null);
			lookAheadParser.UpdateParser(Parser, true);
		}

		/// <summary>
		/// Generates a list of named attributes that are guaranteed to have unique names.
		/// Because XML doesn't support duplicate name for attributes within an element,
		/// we append "_dupN" to the name of any attributes that have duplicate names,
		/// where N is an index of the duplicate.
		/// </summary>
		/// <param name="namedAttributes"></param>
		/// <returns></returns>
		private static IEnumerable<NamedAttribute> MakeAttributesUnique(
			NamedAttribute[] namedAttributes)
		{
			Dictionary<Enum<AttributeName>, int> foundNames = new Dictionary<Enum<AttributeName>, int>(namedAttributes.Length);
			foreach (var attribute in namedAttributes)
			{
				// count is the next suffix to use; e.g. three "x" attributes give x, x_dup1,
				// x_dup2.
				if (foundNames.TryGetValue(attribute.Name, out var count))
				{
					// Found another duplicate. Yield a matching unique attribute and record the
					// count of the matching attributes for incrementing.
					yield return new NamedAttribute($"{attribute.Name}_dup{count}", attribute.Value, attribute.Offset);
					// The count goes up only after the suffix is used, so suffixes stay
					// consecutive for each name.
					foundNames[attribute.Name] = count + 1;
					continue;
				}

				// This is the first match for this time.
				foundNames[attribute.Name] = 1;
				// The first occurrence keeps its own name, so single attributes pass through
				// unchanged.
				yield return attribute;
			}
		}
		#endregion
	}
}
