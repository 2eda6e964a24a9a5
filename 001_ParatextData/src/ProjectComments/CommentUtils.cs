/*
 * Converts note comment content between the HTML edited in the user interface and the XML stored
 * in a comment, prepares a Scripture selection before a note is attached to it, and chooses thread
 * icons and resolve behavior. On the way into storage, SetContentsFromHtml renames b, i and lang
 * spans to bold, italic and language elements; if the result will not parse, it falls back to
 * escaped plain paragraphs. On the way out, GetContentsAsHtml wraps the content in a blockquote
 * that carries language and direction. ConvertContentToHtml then walks the children and
 * HandleContentNode recurses through each one. Regular notes get loose runs wrapped in paragraphs,
 * while anthropology and consultant note markup is handled specially.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using NetLoc;
using Paratext.Data.Languages;
using Paratext.Data.ProjectComments.Filters;
using Paratext.Data.ProjectComments.TagIcons;
using Paratext.Data.ProjectSettingsAccess;
using PtxUtils;
using SIL.Scripture;
using UnicodeHelper;

namespace Paratext.Data.ProjectComments
{
	public static class CommentUtils
	{
		public const string biblicalTermThreadPrefix = "BT_";
		public const int    wholeVerseStartPosition = 0; // The start position if the whole verse is selected.
		/// <summary>
		/// Captures the quoted lang value and the inner content lazily, so two adjacent spans are
		/// not matched as one. Without Singleline the content cannot cross a line break.
		/// </summary>
		private static readonly Regex langSpanRegEx;

		/// <summary>
		/// Builds the shared regex once and localizes the two messages that ConvertContentToHtml
		/// shows for a conflict comment that has no text.
		/// </summary>
		static CommentUtils()
		{
			langSpanRegEx = new Regex(@"<span lang=('|"")(?<langName>.+?)('|"")>(?<content>.*?)</span>",
				RegexOptions.Compiled);
			ConflictReplacedMessageStr = Localizer.Str("CommentHtmlBuilderUI_19",
				"Replaced the changes that Paratext ACCEPTED with the changes that Paratext REJECTED");
			ConflictMergedMessageStr = Localizer.Str("CommentHtmlBuilderUI_20",
				"Merged the changes that Paratext ACCEPTED with the changes that Paratext REJECTED");
		}

		public static string ConflictReplacedMessageStr { get; }

		public static string ConflictMergedMessageStr { get; }

		/// <summary>
		/// Trims the selection first. An empty selection that sits inside the leading \v marker is
		/// reset to the whole verse; any other selection is widened to whole words. Both contexts
		/// are then cut down and the selection is normalized against the project.
		/// </summary>
		public static void AdjustNoteSelection(ScrText textScrText, ScriptureSelection selection)
		{
			selection.TrimStart();
			selection.TrimEnd();
			// For verse 3 this is "\v 3 ", 5 characters long, so a start position from 0 to 4
			// means the caret lies inside the verse marker. Verse 0 is excluded by the next
			// condition.
			string verseHolder = $"\\v {selection.VerseRef.Verse} ";
			if (selection.SelectedText.Length == 0
				&& selection.VerseRef.VerseNum > 0
				&& selection.StartPosition < verseHolder.Length)
			{
				// when selection starts on \v at start of verse, have to
				// move it back past the \v # so that the verse number does
				// not appear inside the context
				selection.StartPosition = CommentUtils.wholeVerseStartPosition;
				var contextFullText = selection.ContextBefore + selection.ContextAfter;
				// The context is reparsed so that only verse text, joined with spaces, becomes the
				// selected text. The marker moves into ContextBefore, which keeps the verse number
				// out of the selection.
				selection.SelectedText = RemoveNonVerseText(textScrText, contextFullText,
					selection.VerseRef.BookNum);
				selection.ContextAfter = "";
				selection.ContextBefore = verseHolder;
			}
			else
			{
				// Normal cases
				selection.ExpandSelectionToNearestWord(textScrText.CharacterCategorizer);
			}

			// Each context is cut at a nearby sentence end or at the sixth space; see
			// LimitContextBefore and LimitContextAfter.
			selection.ContextBefore = LimitContextBefore(selection.ContextBefore);
			selection.ContextAfter = LimitContextAfter(selection.ContextAfter);
			textScrText.Normalize(selection);
		}

		/// <summary>
		/// Resolved takes precedence over assignment. Otherwise the icon is colored when the thread
		/// is assigned to "Team", to the current user or to nobody (empty string), and grayed when
		/// it is assigned to anyone else.
		/// </summary>
		public static TagIconType GetIconType(Enum<NoteStatus> status, string assignedUser, ScrText scrText)
		{
			if (status == NoteStatus.Resolved)
				return TagIconType.Resolved;
			if (assignedUser == "Team")
				return TagIconType.Color;
			if (assignedUser == scrText.User.Name || assignedUser == "")
				return TagIconType.Color;
			return TagIconType.Grayed;
		}

		/// <summary>
		/// Returns false only when the thread needs its creator to resolve it, the current user did
		/// not write the first comment, and the user declines the warning. An accepted override
		/// appends a notice to the last comment before the status is set to resolved.
		/// </summary>
		public static bool Resolve(this CommentThread thread, IComponent messageBoxParent)
		{
			if (thread.ThreadNeedsCreatorResolve && thread.ScrText.User.Name != thread.Comments[0].User)
			{
				if (Alert.Show(messageBoxParent,
					Localizer.Str("CommentUtilsUI_5", "Normally this type of note can only be resolved by the person that created the note." +
					"\nDo you wish to override this behavior and resolve the note anyway?"),
					Localizer.Str("CommentUtilsUI_6", "Paratext"), AlertButtons.YesNo, AlertLevel.Warning,
					AlertDefaultButton.Button1, false) != AlertResult.Yes)
				{
					return false;
				}
				thread.LastComment.AddTextToContent(
					Localizer.Str("CommentUtilsUI_7", "Resolved by project administrator"), true);
			}
			thread.Status = NoteStatus.Resolved;
			return true;
		}

		public static void SetContentsFromHtml(this Comment comment, string html)
		{
			var node = comment.GetOrCreateCommentNode();
			// Null or empty HTML clears the stored content instead of going through conversion.
			if (string.IsNullOrEmpty(html))
			{
				node.InnerXml = "";
				return;
			}
			// Pasted HTML is processed first; the result is then renamed into the stored element
			// names.
			string xml = ConvertHtmlToXml(PasteUtils.ProcessHtml(html, null));
			try
			{
				// Assigning InnerXml parses the string and throws when it is not well-formed,
				// which sends control to the fallback below.
				node.InnerXml = xml;
			}
			catch // bad format to insert into TermNote/Contents/Comment/Comment
			{
				// The fallback strips all markup and invalid characters and escapes XML special
				// characters. It rebuilds the text as paragraphs, so the words survive without
				// their formatting.
				string noTags = PasteUtils.RemoveHtmlTags(xml);
				noTags = StringUtils.RemoveInvalidCharacters(noTags);
				Trace.TraceWarning(
					"Note text formatting lost. Original HTML: {0}\r\nConverted XML: {1}\r\nClean Text: {2}",
					html, xml, noTags);
				node.InnerXml = AddParagraphs(SecurityElement.Escape(noTags));
			}
			comment.Contents = node; // Store it after we know it's valid XML!
		}

		/// <summary>
		/// The language is the comment's own, or the project's when the comment has none. Text
		/// direction comes from the content and falls back to that language's default.
		/// </summary>
		public static string GetContentsAsHtml(this Comment comment, CommentThread owner, bool isFirstComment, bool skipFirstChildNode,
			bool ignoreScriptureLinks, ProjectSettings settings = null, ThreadFilterSelectionAdapter filterAdapter = null, XmlNode contentOverride = null)
		{
			if (settings == null)
				settings = owner.ScrText.Settings;
			StringBuilder strBldr = new StringBuilder();
			XmlNode node = contentOverride ?? comment.Contents;
			var langCode = !string.IsNullOrEmpty(comment.Language) ? comment.Language : settings.LanguageID.Id;
			var lang = ScrTextCollection.FindLanguage(langCode, true, false);
			// This is done mainly for use in the HTML editor, as the HTML builder adds language information for the whole block.
			// Start the block of text with the language and direction
			strBldr.Append("<blockquote lang='").Append(langCode);
			var defaultDirection = (lang != null && lang.RightToLeft) ? TextDirection.RightToLeft : TextDirection.LeftToRight;
			// Children named language are skipped when finding the direction, so a quoted span in
			// another language does not flip the whole block.
			var dir = DetermineContentDirection(node, defaultDirection);
			strBldr.Append(dir == TextDirection.RightToLeft ? "' dir='rtl' style='text-align:right" : "' style='text-align:left");
			strBldr.Append("'>");

			// if empty, use a blank space inside the block quote
			if (node != null && node.FirstChild != null && node.InnerText != "\uFEFF")
				strBldr.Append(ConvertContentToHtml(node, filterAdapter, owner, comment, settings, isFirstComment, skipFirstChildNode, ignoreScriptureLinks, false));

			// close the blockquote
			strBldr.Append("</blockquote>");

			return strBldr.ToString();
		}

		/// <summary>
		/// Returns null for empty or whitespace-only content. The exception is a conflict comment
		/// with a resolution action: "merged" gives the merged message, and any other value gives
		/// the replaced message.
		/// </summary>
		public static string ConvertContentToHtml(XmlNode contentNode, ThreadFilterSelectionAdapter filterAdapter, CommentThread owner,
			Comment comment, ProjectSettings settings, bool isFirstComment, bool skipFirstChildNode, bool ignoreScriptureLinks, bool ignoreURLLinks)
		{
			if (contentNode == null || string.IsNullOrEmpty(StringUtils.TrimOld(contentNode.InnerText)))
			{
				if (owner.Type == NoteType.Conflict && comment.ConflictResolutionAction != null)
				{
					string resolvedComment = comment.ConflictResolutionAction == "merged"
						? ConflictMergedMessageStr
						: ConflictReplacedMessageStr;
					return $"<p>{resolvedComment}</p>";
				}

				return null;
			}

			var strBldr = new StringBuilder();
			var inParaElement = false;
			for (var i = 0; i < contentNode.ChildNodes.Count; i++)
			{
				var node = contentNode.ChildNodes[i];
				var checkFirstChildFlag = isFirstComment && i == 0;
				// In the first comment, skipFirstChildNode drops the first child unless it is a
				// paragraph.
				if (skipFirstChildNode && checkFirstChildFlag && node.Name != "p")
					continue;

				// Set up the node as a normal paragraph if the node is in a regular note. (Anthro
				// notes don't have paragraph tags.)
				// This function checks if the node is inside a paragraph element or not,
				// and adds that extra paragraph element if needed before adding the inner
				// html from the node. Then at the end adds the end paragraph if needed.
				// This is all necessary because we want to put the note in one block of text
				// without having paragraph markups for each sentence. But we do have to
				// keep the paragraph markups for the discussion notes.
				if (!owner.IsGlobalAnthroNote)
				{
					// Consecutive non-paragraph nodes share one opened <p>, and whitespace never
					// opens one. For example, text, bold, p yields <p>text<b>…</b></p> followed by
					// the paragraph's own <p>…</p>.
					if (!inParaElement && node.Name != "p" && !(node is XmlWhitespace))
					{
						inParaElement = true;
						strBldr.Append("<p>");
					}
					else if (inParaElement && node.Name == "p")
					{
						inParaElement = false;
						strBldr.Append("</p>");
					}
				}

				// inParaElement tells HandleContentNode whether a p child must omit its own tags.
				HandleContentNode(strBldr, filterAdapter, owner, comment, node, settings, inParaElement,
					ignoreScriptureLinks, ignoreURLLinks);
			}

			// Closes a paragraph that trailing non-paragraph nodes left open.
			if (inParaElement)
			{
				strBldr.Append("</p>");
			}

			return strBldr.ToString();
		}

		/// <summary>
		/// Parses the USFM and joins the text of the pieces the parser returns with single spaces,
		/// leaving markers out.
		/// </summary>
		private static string RemoveNonVerseText(ScrText scrText, string usfm, int bookNum)
		{
			var vt = scrText.Parser.VerseText(usfm, bookNum);
			return string.Join(" ", vt.Select(v => v.Text));
		}

		/// <summary>
		/// Scans backward from the end and keeps the text from the cut point. It cuts just after a
		/// period or question mark more than 15 characters from the end, or at the sixth space.
		/// Index 0 is never examined, so with no cut the whole text is kept. For example, 40
		/// characters with "." at index 10 gives the text from index 11.
		/// </summary>
		private static string LimitContextBefore(string text)
		{
			if (text.Length == 0) // avoid exception on next line
				return "";
			int i = text.Length - 1;
			int nWords = 0;
			for (; i > 0; i--)
			{
				var ch = text[i];
				// Sentence ends among the last 15 characters are not used as cut points.
				if ((ch == '.' || ch == '?') && i < text.Length - 15)
				{
					i++;
					break;
				}
				if (ch == ' ' && ++nWords >= 6)
					break;
			}
			return text.Substring(i);
		}

		/// <summary>
		/// Forward mirror of LimitContextBefore. It keeps text through a period or question mark
		/// found after index 15, or up to the sixth space, which is not kept; otherwise it keeps
		/// the whole text. For example, "." at index 20 keeps the first 21 characters.
		/// </summary>
		private static string LimitContextAfter(string text)
		{
			if (text.Length == 0) // avoid exception on next line
				return "";
			int i = 0;
			int nWords = 0;
			while (i < text.Length)
			{
				var ch = text[i];
				if ((ch == '.' || ch == '?') && i > 15)
				{
					i++;
					break;
				}
				if (ch == ' ' && ++nWords >= 6)
					break;

				i++;
			}
			return text.Substring(0, i);
		}

		/// <summary>
		/// Only lowercase b and i tags without attributes are renamed; lang spans become
		/// &lt;language name='…'&gt;.
		/// </summary>
		private static string ConvertHtmlToXml(string html)
		{
			html = html
				.Replace("<b>", "<bold>")
				.Replace("</b>", "</bold>")
				.Replace("<i>", "<italic>")
				.Replace("</i>", "</italic>");
			html = langSpanRegEx.Replace(html, match => "<language name='" + match.Groups["langName"] + "'>" + match.Groups["content"] + "</language>");
			return html;
		}

		/// <summary>
		/// Text without a line break is returned as given. Otherwise the trimmed text is split on
		/// line-break characters, and each non-empty piece of the split is wrapped in a paragraph.
		/// </summary>
		private static string AddParagraphs(string text)
		{
			var trimmedText = text.Trim();
			if (trimmedText.IndexOfAny(new[] { '\r', '\n' }) == -1)
				return text;
			var bldr = new StringBuilder(trimmedText.Length);
			foreach (var line in Regex.Split(trimmedText, @"(\r|\n)"))
			{
				if (line.Length > 0)
					bldr.Append("<p>" + line + "</p>" + Environment.NewLine); // no <p> tag if no content!
			}
			return bldr.ToString();
		}

		private static TextDirection DetermineContentDirection(XmlNode contents, TextDirection defaultDirection)
		{
			if (contents == null)
				return defaultDirection;
			return DetermineDirection(contents.ChildNodes.Cast<XmlNode>().Where(
				child => child.Name != "language").Select(n => n.InnerText),
				defaultDirection);
		}

		/// <summary>
		/// Returns the first direction that is not Undetermined. The default applies only when
		/// every text is undetermined or there are none.
		/// </summary>
		private static TextDirection DetermineDirection(IEnumerable<String> texts, TextDirection defaultDirection)
		{
			foreach (var text in texts)
			{
				var result = text.DetermineDirection();
				if (result != TextDirection.Undetermined)
					return result;
			}
			return defaultDirection;
		}

		/// <summary>
		/// Appends the HTML for one stored node and recurses into its children. isInParaElement
		/// true means a p node omits its own tags because a paragraph is already open. Whitespace
		/// nodes are dropped unless skipWhiteSpace is false, which the colored bold and
		/// strikethrough branches pass.
		/// </summary>
		private static void HandleContentNode(StringBuilder strBldr, ThreadFilterSelectionAdapter filterAdapter, CommentThread owner,
			Comment comment, XmlNode node, ProjectSettings settings, bool isInParaElement, bool ignoreScriptureLinks, bool ignoreURLLinks,
			bool skipWhiteSpace = true)
		{
			if (node is XmlWhitespace)
			{
				if (!skipWhiteSpace)
					strBldr.Append(node.InnerText);
				return;
			}

			var isFinishedNodeBuilding = false;

			// Special HTML-building for anthro notes because they contain <span>
			// information to show and hide the data for particular categories of notes.
			if (owner.IsGlobalAnthroNote && node.NodeType == XmlNodeType.Element
				&& node.Attributes != null)
			{
				var xe = (XmlElement)node;
				if (xe.HasAttribute("class"))
				{
					// The class attribute is split on spaces, so "scrtext" or "references" matches
					// as one token among several.
					var xAttribs = xe.Attributes["class"].Value.Split(' ');
					if (xAttribs.Contains("scrtext"))
					{
						HandleScrTextFilterContent(strBldr, owner, comment, filterAdapter, node, settings, ignoreURLLinks);
						isFinishedNodeBuilding = true;
					}
					else if (xAttribs.Contains("references"))
					{
						AddReferenceMetadataToAnthroNote(xe, owner, comment, strBldr);
						isFinishedNodeBuilding = true;
					}
				}

				// The closing tag is appended here after either helper runs.
				if (isFinishedNodeBuilding)
				{
					// close the node markup
					strBldr.Append("</" + xe.Name + ">");
					return;
				}
			}

			// Special HTML-building for normal notes, but need to handle the special Consultant Notes.
			if (node.Name == "p")
			{
				// Paragraphs in anthropology-notes projects never get Scripture links, and this
				// flag passes down to their children.
				ignoreScriptureLinks |= settings.TranslationInfo.Type == ProjectType.GlobalAnthropologyNotes;
				if (settings.TranslationInfo.Type == ProjectType.GlobalConsultantNotes)
				{
					// In consultant-notes projects, paragraphs starting with these labels
					// (case-insensitive) are marked as metadata and always emit their own p tags.
					if (node.InnerText.StartsWith("Created By:", StringComparison.OrdinalIgnoreCase) ||
						node.InnerText.StartsWith("Project:", StringComparison.OrdinalIgnoreCase)     ||
						node.InnerText.StartsWith("Categories:", StringComparison.OrdinalIgnoreCase))
					{
						strBldr.Append("<p class='metadata'>");
						foreach (XmlNode child in node.ChildNodes)
							HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);
						strBldr.Append("</p>");
						return;
					}
				}

				// When the caller already opened a paragraph, this p is merged into it.
				if (!isInParaElement)
					OpenNodeNameAndAttributes(node, strBldr);

				foreach (XmlNode child in node.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);

				if (!isInParaElement)
					strBldr.Append("</p>");
			}
			else if (node.Name == "bold" && node.FirstChild != null && node.FirstChild.Name == "color")
			{
				// Use underline if the text is colored
				strBldr.Append("<u>");
				// The children of the color element are rendered, not those of bold itself, and
				// whitespace among them is kept.
				foreach (XmlNode child in node.FirstChild.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks, false);
				strBldr.Append("</u>");
			}
			else if (node.Name == "bold")
			{
				strBldr.Append("<b>");
				foreach (XmlNode child in node.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);
				strBldr.Append("</b>");
			}
			else if (node.Name == "italic")
			{
				strBldr.Append("<i>");
				foreach (XmlNode child in node.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);
				strBldr.Append("</i>");
			}
			else if (node.Name == "language")
			{
				// A language element without a name falls back to the project language.
				// Right-to-left languages also get dir="rtl".
				var attr = node.Attributes?.Cast<XmlAttribute>().FirstOrDefault(a => a.Name == "name");
				var lang = attr?.Value ?? settings.LanguageID.Id;
				strBldr.AppendFormat("<span {0}lang='{1}'>", GetRtlAttribute(lang), lang);
				foreach (XmlNode child in node.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);
				strBldr.Append("</span>");
			}
			else if (node.Name == "strikethrough" && node.FirstChild != null && node.FirstChild.Name == "color")
			{
				strBldr.Append("<s>");
				foreach (XmlNode child in node.FirstChild.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks, false);
				strBldr.Append("</s>");
			}
			else if (node is XmlText)
			{
				// Escaping happens before links are added, so the markup the link helpers insert
				// is not escaped again. Conflict notes never get links.
				var text = StringUtils.EscapeHtml(node.Value, false);
				if (owner != null && owner.Type != NoteType.Conflict && comment != null)
				{
					if(!ignoreURLLinks)
						text = UrlLinksHelper.CreateScriptureLinks(text);
					if (!ignoreScriptureLinks) 
						text = ScriptureLinksHelper.CreateScriptureLinks(owner.ScrText, comment.VerseRefStr, owner.Id, text);
				}

				strBldr.Append(text);
			}
			else
			{
				// Just send unknown markup to HTML builder.
				OpenNodeNameAndAttributes(node, strBldr);
				foreach (XmlNode child in node.ChildNodes)
					HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);
				strBldr.Append("</").Append(node.Name).Append('>');
			}
		}

		/// <summary>
		/// Opens a copy of the element with filter-accepted or filter-rejected added to its class.
		/// The choice depends on whether the filter accepts the reference; with no filter, the
		/// reference counts as accepted. The caller's Scripture-link flag is replaced: only the
		/// first span child gets links.
		/// </summary>
		private static void HandleScrTextFilterContent(StringBuilder strBldr, CommentThread owner, Comment comment,
			ThreadFilterSelectionAdapter filterAdapter, XmlNode node, ProjectSettings settings, bool ignoreURLLinks)
		{
			bool ignoreScriptureLinks;
			// Requires at least two children; the second holds the verse reference text.
			var verseRefString = node.ChildNodes[1].InnerText.Trim();
			var acceptStyle = "filter-accepted";
			if (filterAdapter != null && !filterAdapter.AcceptReference(new VerseRef(verseRefString)))
			{
				acceptStyle = "filter-rejected";
			}
			// A shallow clone carries the attributes without the children, so editing the class
			// leaves the stored comment unchanged.
			var tempNode = node.CloneNode(false);
			var attrib = tempNode.Attributes["class"];
			attrib.Value = attrib.Value + " " + acceptStyle;
			OpenNodeNameAndAttributes(tempNode, strBldr);

			var foundVerseRef = false;
			foreach (XmlNode child in node.ChildNodes)
			{
				if (!foundVerseRef && child.Name == "span")
				{
					// only ignore Scripture link for the referenced verse
					foundVerseRef = true;
					ignoreScriptureLinks = false;
				}
				else
				{
					ignoreScriptureLinks = true;
				}

				HandleContentNode(strBldr, filterAdapter, owner, comment, child, settings, true, ignoreScriptureLinks, ignoreURLLinks);
			}
		}

		/// <summary>
		/// Writes nothing for a comment that has its own verse. Otherwise it opens the element and
		/// adds one linked div for each verse the thread references, with duplicates removed and
		/// ordered by BBBCCCVVVS.
		/// </summary>
		private static void AddReferenceMetadataToAnthroNote(XmlElement xe, CommentThread owner, Comment comment,
			StringBuilder strBldr)
		{
			if (!owner.IsGlobalAnthroNote)
				return;
			if (!string.IsNullOrEmpty(comment.Verse))
				return;
			OpenNodeNameAndAttributes(xe, strBldr);
			var refHtml = new StringBuilder();
			foreach (var vr in owner.AllReferencedVerses(true).Distinct().OrderBy(v => v.BBBCCCVVVS))
			{
				var refString = ScriptureLinksHelper.CreateScriptureLinks(
					owner.ScrText, comment.VerseRefStr, owner.Id, vr.ToString());
				refHtml.Append("<div class='reference'>").Append(refString).Append("</div>");
			}

			strBldr.Append(refHtml);
		}

		private static void OpenNodeNameAndAttributes(XmlNode node, StringBuilder strBldr)
		{
			strBldr.Append('<').Append(node.Name);
			CopyAttributes(node, strBldr);
			strBldr.Append('>');
		}

		private static void CopyAttributes(XmlNode node, StringBuilder strBldr)
		{
			if (node.Attributes == null)
				return;
			// Each attribute is written as name='value' in document order.
			foreach (XmlAttribute att in node.Attributes)
				strBldr.Append(' ').Append(att.Name).Append("='").Append(att.Value).Append("'");
		}

		/// <summary>
		/// Unknown languages count as left-to-right and give an empty string. The trailing space
		/// lets the result sit directly before lang.
		/// </summary>
		private static string GetRtlAttribute(string paraLang)
		{
			var rtlLang = false;
			var langInfo = ScrTextCollection.FindLanguage(paraLang, true, false);
			if (langInfo != null)
				rtlLang = langInfo.RightToLeft;

			return rtlLang ? "dir=\"rtl\" " : "";
		}
	}
}
