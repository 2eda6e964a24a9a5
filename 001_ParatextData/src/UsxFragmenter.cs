/*
 * Rebuilds USFM text from a USX tree and records fragments that map spans of that text back to the
 * USX nodes they came from. FindFragments walks the nodes in document order. Text and single-space
 * whitespace nodes become text fragments. Each element writes its opening marker through
 * AppendStartUsfm when entered, and its closing marker or trailing attributes through
 * AppendEndUsfm when left. All output goes into one StringBuilder, whose current length is the
 * offset stored in each fragment. The stylesheet given to FindFragments is kept in a static field
 * that AppendAttributes reads for default attribute names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using JetBrains.Annotations;
using PtxUtils;

namespace Paratext.Data
{
	public static class UsxFragmenter
	{
		/// <summary>
		/// Set by each FindFragments call and read by AppendAttributes during that call's walk, so
		/// its value is whatever the latest call supplied.
		/// </summary>
		[NotNull]
		private static ScrStylesheet stylesheet;

		private static readonly XPathExpression parentNodeExpr = XPathExpression.Compile("..");
		/// <summary>
		/// Matches the current element unless it carries closed="false", so closed="false"
		/// suppresses the end marker.
		/// </summary>
		private static readonly XPathExpression hasEndMarker = XPathExpression.Compile("*[not(@closed) or @closed='true']");
		// Style and status are special attributes for USFM representation. - "title" is currently used in <ms>
		// - "closed" is used in <chapter>, <verse>, and <ms>.  See UsxParserState.UpdateState().
		private static readonly XPathExpression dataAttributes = XPathExpression.Compile("@*[name() != 'style' and name() != 'status' and name() != 'title' and name() != 'closed']");

		[NotNull]
		public static List<IFragment> FindFragments([NotNull] ScrStylesheet scrStylesheet, [NotNull] XPathNavigator start,
			[NotNull] XPathExpression stopExpression, out string usfm, bool allowInvisibleChars)
		{
			// Wraps the compiled XPath stop test as a predicate on the navigator's current node.
			return FindFragments(scrStylesheet, start,
				nav => nav.Matches(stopExpression), out usfm, allowInvisibleChars);
		}

		[NotNull]
		public static List<IFragment> FindFragments(
			[NotNull] ScrStylesheet scrStylesheet,
			[NotNull] XPathNavigator start,
			[NotNull] Func<XPathNavigator, bool> stopExpression,
			out string usfm,
			bool allowInvisibleChars,
			[CanBeNull] Action<string> handleUnexpectedData = null)
		{
			if (stopExpression == null)
				throw new ArgumentNullException(nameof(stopExpression));
			stylesheet = scrStylesheet;
			var usfmBuilder = new StringBuilder();
			var fragments = new List<IFragment>();
			// A separate navigator, so moving it leaves the caller's start position unchanged.
			XPathNavigator nav = start.CreateNavigator();
			bool finished = false;
			do
			{
				if (nav.NodeType == XPathNodeType.Text)
				{
					AddTextUsfm(nav, usfmBuilder, fragments, allowInvisibleChars);
				}
				// KLUDGE - ScrChecks are inconsistent with how they treat whitespace, so for now we will assume that only
				// whitespace consisting of a single space is significant.
				else if (nav.NodeType == XPathNodeType.Whitespace)
				{
					// Example: a "\r\n\t" run between two para elements is dropped, while a lone
					// space between two char elements is kept as text.
					if (nav.Value == " ")
						AddTextUsfm(nav, usfmBuilder, fragments, allowInvisibleChars);
				}
				else
				{
					// AppendStartUsfm handles end elements with no start, but not start elements with no end.
					AppendStartUsfm(nav, usfmBuilder, fragments, handleUnexpectedData);
				}

				// Pre-order walk: descend if possible; otherwise close this node, move to the next
				// sibling, and close each ancestor whose children are exhausted. Reaching the root
				// with nowhere to go ends the walk, so a start inside the tree continues past its
				// own subtree until the stop test matches.
				if (!nav.MoveToFirstChild())
				{
					// AppendEndUsfm handles some start elements with no end.
					AppendEndUsfm(nav, usfmBuilder, fragments);
					while (!nav.MoveToNext())
					{
						if (!nav.MoveToParent())
						{
							finished = true;
							break;
						}
						AppendEndUsfm(nav, usfmBuilder, fragments);
					}
				}
				// The stop test is applied to the node about to be processed, so a matching node
				// and everything after it are not emitted; UsxImporter's test matches nothing, so
				// its walk covers the whole document.
				finished = finished || stopExpression(nav);
			} while (!finished);
			usfm = usfmBuilder.ToString();
			return fragments;
		}

		private static void AddTextUsfm(XPathNavigator nav, StringBuilder usfmBuilder, List<IFragment> fragments,
			bool allowInvisibleChars)
		{
			string usxValue = nav.Value;
			string usfmValue = usxValue;
			if (!allowInvisibleChars)
				usfmValue = usfmValue.Replace('\u00A0', '~');
			// Unless invisible characters are allowed, each no-break space becomes the USFM tilde
			// before recording. The offset is the builder length before appending: with 12
			// characters already written, text "In the" is recorded at 12.
			fragments.Add(new TextFragment(usfmValue, usfmBuilder.Length, nav.CreateNavigator()));
			usfmBuilder.Append(usfmValue);
		}

		private static void AppendStartUsfm(XPathNavigator nav, StringBuilder usfmBuilder, List<IFragment> fragments, [CanBeNull] Action<string> handleUnexpectedData)
		{
			if (nav.NodeType != XPathNodeType.Element)
				return;
			// A chapter or verse with an eid attribute is an end milestone and produces no USFM.
			if ((nav.LocalName == "chapter" || nav.LocalName == "verse") && nav.Clone().MoveToAttribute("eid", ""))
				return;
			switch (nav.LocalName)
			{
			case "chapter":
			case "book":
			case "para":
			case "row":
			case "sidebar":
				// Block-level elements start a fresh token, so a space is added unless the text so
				// far is empty or already ends in one.
				if (usfmBuilder.Length > 0 && usfmBuilder[usfmBuilder.Length - 1] != ' ')
					usfmBuilder.Append(' ');
				break;
			}
			switch (nav.LocalName)
			{
			case "chapter":
				{
					string alt = nav.GetAttribute("altnumber", "");
					string pub = nav.GetAttribute("pubnumber", "");
					// Example: number 3, altnumber 4 and pubnumber C give "\c 3 \ca 4\ca* \cp C ".
					string extra = (alt != "" ? $@" \ca {alt}\ca*" : "") + (pub != "" ? $@" \cp {pub}" : "");
					if (nav.GetAttribute("style", "") != "c")
						(handleUnexpectedData ?? DebugFail)("Incorrect chapter style");
					usfmBuilder.Append($@"\c {nav.GetAttribute("number", "")}{extra} ");
				}
				break;
			case "verse":
				{
					string alt = nav.GetAttribute("altnumber", "");
					string pub = nav.GetAttribute("pubnumber", "");
					// Unlike chapter, the extras get no leading space: style v, number 2,
					// altnumber 3 gives "\v 2 \va 3\va*".
					string extra = (alt != "" ? $@"\va {alt}\va*" : "") + (pub != "" ? $@"\vp {pub}\vp*" : "");
					usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} {nav.GetAttribute("number", "")} {extra}");
				}
				break;
			case "book":
				usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} {nav.GetAttribute("code", "")} ");
				break;
			case "para":
			case "row":
				usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} ");
				break;
			case "link":
			case "char":
				{
					var parent = nav.SelectSingleNode(parentNodeExpr);
					// A char directly inside another char is written with the nested "+" prefix,
					// e.g. "\+nd ".
					bool isNested = parent != null && parent.LocalName == "char";
					usfmBuilder.Append($@"\{(isNested ? "+" : "") + nav.GetAttribute("style", "")} ");
				}
				break;
			case "note":
				{
					var cat = nav.GetAttribute("category", "");
					if (cat != "")
					{
						usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} {nav.GetAttribute("caller", "")} \cat {cat}\cat*");
					}
					else
					{
						usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} {nav.GetAttribute("caller", "")} ");
					}
				}
				break;
			case "unmatched":
				usfmBuilder.Append($@"\{nav.GetAttribute("marker", "")}");
				break;
			case "figure":
				usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} ");
				break;
			case "cell":
				var columnspan = nav.GetAttribute("colspan", "");
				if (String.IsNullOrEmpty(columnspan))
					usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} ");
				else
				{
					// With a colspan, ScrStylesheet.RangeMarker builds the marker name from the
					// style and the span instead of using the plain style.
					usfmBuilder.Append($@"\{ScrStylesheet.RangeMarker(nav.GetAttribute("style", ""), columnspan)} ");
				}
				break;
			case "sidebar":
				{
					var cat = nav.GetAttribute("category", "");
					if (cat != "")
					{
						usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} \cat {cat}\cat*");
					}
					else
					{
						usfmBuilder.Append($@"\{nav.GetAttribute("style", "")} ");
					}
				}
				break;
			case "optbreak":
				usfmBuilder.Append("//");
				break;
			case "ms":
				var markerName = nav.GetAttribute("style", "");
				usfmBuilder.Append($@"\{markerName}");
				// Milestones close themselves: attributes, if any, follow a space and a bar, then
				// "\*" ends the marker.
				AppendAttributes(nav, markerName, fragments, usfmBuilder, true);
				usfmBuilder.Append(@"\*");
				break;
			// These elements have no opening marker of their own; their children are still visited
			// by the walk.
			case "annot":
			case "table":
			case "quote":
			case "block":
			case "usfm":
			case "text":
			case "usx":
				break;
			// Without a handler, unknown elements go to DebugFail, which ignores the message.
			default:
				(handleUnexpectedData ?? DebugFail)("Unexpected element name: " + nav.LocalName);
				break;
			}
		}

		// For now, do nothing.
		private static void DebugFail([NotNull] string msg)
		{
		}

		/// <summary>
		/// Skips empty values and adds a separating space only once something has been appended
		/// since staringLength. For example, an empty alt and a src of a.jpg give src="a.jpg" with
		/// no leading space.
		/// </summary>
		private static void AppendAttribute(StringBuilder sb, int staringLength, string value, Enum<AttributeName> name)
		{
			if (string.IsNullOrEmpty(value))
				return;
			if (sb.Length > staringLength)
				sb.Append(" ");
			sb.AppendFormat("{0}=\"{1}\"", name, value);
		}

		/// <summary>
		/// Called as the walk leaves an element. Chapter and verse were written whole on entry, and
		/// elements not listed here, such as para and book, add nothing.
		/// </summary>
		private static void AppendEndUsfm(XPathNavigator nav, StringBuilder usfmBuilder, List<IFragment> fragments)
		{
			if (nav.NodeType != XPathNodeType.Element)
				return;

			switch (nav.LocalName)
			{
			case "note":
				if (nav.Matches(hasEndMarker))
					usfmBuilder.Append($@"\{nav.GetAttribute("style", "")}*");
				break;
			case "char":
			case "link":
			{
				// Attributes come after the content and before the end marker, e.g. "\w
				// grace|lemma=\"x\"\w*", or "|x" when lemma is the style's default attribute.
				XPathNavigator parent = nav.SelectSingleNode(parentNodeExpr);
				bool isNested = (parent != null && parent.LocalName == "char");
				string cStyle = nav.GetAttribute("style", "");
				AppendAttributes(nav, cStyle, fragments, usfmBuilder);
					if (nav.Matches(hasEndMarker))
						usfmBuilder.Append($@"\{(isNested ? "+" : "") + cStyle}*");
				}
				break;
			case "figure":
				// Figure content is the caption. After a bar, the attributes follow in a fixed
				// order (alt, src or else file, size, loc, copy, ref), and then the end marker.
				usfmBuilder.Append("|");
				{
					int startingLength = usfmBuilder.Length;
					string path = nav.GetAttribute("src", "");
					if (string.IsNullOrEmpty(path))
						path = nav.GetAttribute("file", "");
					AppendAttribute(usfmBuilder, startingLength, nav.GetAttribute("alt", ""), AttributeName.AlternateDescription);
					AppendAttribute(usfmBuilder, startingLength, path, AttributeName.Source);
					AppendAttribute(usfmBuilder, startingLength, nav.GetAttribute("size", ""), AttributeName.Size);
					AppendAttribute(usfmBuilder, startingLength, nav.GetAttribute("loc", ""), AttributeName.Location);
					AppendAttribute(usfmBuilder, startingLength, nav.GetAttribute("copy", ""), AttributeName.Copyright);
					// The ref fragment is recorded at the builder length before the ref attribute
					// is appended, even when ref is empty and nothing follows.
					fragments.Add(new AttributeFragment(nav.GetAttribute("ref", ""), usfmBuilder.Length, nav.CreateNavigator()));
					AppendAttribute(usfmBuilder, startingLength, nav.GetAttribute("ref", ""), AttributeName.Reference);
				}
				usfmBuilder.Append($@"\{nav.GetAttribute("style", "")}*");
				break;
			case "sidebar":
				// Example: style esb closes as " \esbe ", with a space ensured before it.
				if (usfmBuilder.Length > 0 && usfmBuilder[usfmBuilder.Length - 1] != ' ')
					usfmBuilder.Append(' ');
				if (nav.Matches(hasEndMarker))
					usfmBuilder.Append($@"\{nav.GetAttribute("style", "")}e ");
				break;

			case "chapter":
			case "verse":
				// This case is handled in AppendStartUsfm.
				break;
			}
		}

		private static void AppendAttributes(XPathNavigator nav, string style, List<IFragment> fragments, StringBuilder usfmBuilder, bool appendSpace = false)
		{
			// Style, status, title and closed are excluded, since they describe the marker itself
			// rather than its attribute data.
			XPathNodeIterator attrNodes = nav.Select(dataAttributes);
			if (attrNodes.Count == 0)
				return;
			if (appendSpace)
				usfmBuilder.Append(" ");
			string defaultAttribute = stylesheet?.GetDefaultAttribute(style);
			// A lone attribute that is the style's default is written as "|value" alone, with its
			// fragment placed just after the bar. If the lone attribute is a different one, the
			// lookup below returns null and the full name="value" form is used.
			if (attrNodes.Count == 1 && defaultAttribute != null)
			{
				// Default Attribute Value - just show the value by itself.
				XPathNavigator defaultAttrValue = nav.SelectSingleNode("@" + defaultAttribute);
				if (defaultAttrValue != null)
				{
					usfmBuilder.Append("|");
					fragments.Add(new AttributeFragment(defaultAttrValue.Value, usfmBuilder.Length,
						nav.CreateNavigator()));
					usfmBuilder.Append(defaultAttrValue.Value);
					return;
				}
			}
			bool isFirst = true;
			foreach (XPathNavigator attr in attrNodes)
			{
				// The first attribute is preceded by the bar and later ones by a space: |a="1"
				// b="2".
				usfmBuilder.Append(isFirst ? "|" : " ");
				usfmBuilder.AppendFormat("{0}=\"{1}\"", attr.Name, attr.Value);
				isFirst = false;
			}
		}
	}
}
