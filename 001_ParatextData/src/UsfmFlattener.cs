using System.Collections.Generic;
using System.Linq;
using System.Text;
using SIL.Scripture;
using System.Text.RegularExpressions;

namespace Paratext.Data
{
	/// <summary>
	/// The usfm flattener converts nested USFM stylesheet markers into flattened ones.
	/// </summary>
	public class UsfmFlattener
	{
		private readonly ScrText scrText;
		private readonly ScrStylesheet scrStylesheet;

		/// <summary>
		/// Construct a new usfm flattener using the specified stylesheet.
		/// </summary>
		public UsfmFlattener(ScrText scrText, ScrStylesheet scrStylesheet)
		{
			this.scrStylesheet = scrStylesheet;
			this.scrText = scrText;
		}


		/// <summary>
		/// Flatten a verse of USFM into flattened form
		/// </summary>
		public string Flatten(VerseRef vref, string usfmText)
		{
			var tokens = UsfmToken.Tokenize(scrStylesheet, usfmText, true);
			var state = new ScrParserState(scrText, scrStylesheet, vref);
			var result = new StringBuilder();
			for (int i = 0; i < tokens.Count; i++)
			{
				state.UpdateState(tokens, i, false);
				// These are the raw neighbour tokens. The data tokens below look past a single
				// space token, so that nested-opening patterns separated by one space are still
				// recognised.
				var nextSkippedSpaceToken = i < tokens.Count - 1 ? tokens[i + 1] : null;
				var dataToken = nextSkippedSpaceToken;
				// The index guard keeps dataToken as the space token itself when nothing follows
				// it.
				if (IsOneSpace(dataToken) && i < tokens.Count - 2)
				{
					dataToken = tokens[i + 2];      // skip the single space token
				}

				var previousSkippedSpaceToken = i > 0 ? tokens[i - 1] : null;
				var previousDataToken = previousSkippedSpaceToken;
				if (IsOneSpace(previousDataToken) && i > 1)
				{
					previousDataToken = tokens[i - 2];      // skip the single space token
				}
				OutputFlattenedToken(tokens[i], previousSkippedSpaceToken, nextSkippedSpaceToken, previousDataToken, dataToken, state, result);
			}
			return result.ToString();
		}

		private void OutputFlattenedToken(UsfmToken token, UsfmToken previousToken, UsfmToken nextToken,
			UsfmToken previousDataToken, UsfmToken nextDataToken, ScrParserState state, StringBuilder result)
		{
			// The space token between "\wj" and "\+w" is dropped. The pair is written as a single
			// combined marker when the nested marker itself is output.
			if (ImmediatelyNestedOpeningMarkers(previousDataToken, token, nextDataToken))
			{
				return; // we don't want to want to generate actions for a nested opening marker
			}

			if (token.Text != null)
			{
				result.Append(token.Text);
			}

			if (token.Type == UsfmTokenType.Character)
			{
				OutputFlattenedCharacterStartToken(token, previousToken, nextToken, previousDataToken, nextDataToken, state, result);
				return;
			}

			if (token.Type == UsfmTokenType.End)
			{
				if (IsNoteMarker(token.Marker))
				{
					OutputFlattenedNoteEndToken(token, state, result);
					return;
				}

				OutputFlattenedCharacterEndToken(token, previousDataToken, nextDataToken, state, result);
				return;
			}

			if (token.Type == UsfmTokenType.Attribute)
			{
				result.Append(token.ToAttributeString());
				return;
			}

			if (token.Type == UsfmTokenType.Note)
			{
				OutputFlattenedNoteStartToken(token, state, result);
				return;
			}

			if (token.Type == UsfmTokenType.Milestone || token.Type == UsfmTokenType.MilestoneEnd)
			{
				OutputFlattenedMilestoneToken(token, result);
				return;
			}

			OutputOtherFlattenedToken(token, result, nextToken);
		}

		private static bool IsOneSpace(UsfmToken token)
		{
			return token != null && !token.HasData && token.Text == " ";
		}

		/// <summary>
		/// We don't want to generate actions for a nested opening marker, so we need to find those.
		/// This figures out if the three tokens could be generated from nested opening markers
		/// Something like "\wj1 \+w" or "\wj1 \+wh"
		/// </summary>
		private static bool ImmediatelyNestedOpeningMarkers(UsfmToken firstToken, UsfmToken middleToken, UsfmToken lastToken)
		{
			return IsOneSpace(middleToken) && firstToken != null && firstToken.Type == UsfmTokenType.Character &&
				!firstToken.Marker.StartsWith("+", System.StringComparison.InvariantCulture)
				&& lastToken != null && lastToken.Type == UsfmTokenType.Character &&
				lastToken.Marker.StartsWith("+", System.StringComparison.InvariantCulture);
		}

		private bool IsNoteMarker(string marker)
		{
			// The trailing "*" is removed so that end markers look up the same stylesheet tag as
			// their start markers.
			return scrStylesheet.GetTag(marker.TrimEnd('*')).StyleType == ScrStyleType.scNoteStyle;
		}

		private void OutputFlattenedMilestoneToken(UsfmToken token, StringBuilder result)
		{
			if (!string.IsNullOrEmpty(token.Marker))
			{
				result.Append(@"\" + token.Marker);
				if (token.HasAttributes)
				{
					result.Append(" |" +
						string.Join(" ", token.Attributes.Select(x => x.Name + "=\"" + x.Value + @"""")));
				}
				result.Append(@"\*");
			}
		}

		private void OutputOtherFlattenedToken(UsfmToken token, StringBuilder result, UsfmToken nextToken)
		{
			if (!string.IsNullOrEmpty(token.Marker))
			{
				result.Append(@"\" + token.Marker);
				if (token.Data != null)
					result.Append(" ");
			}
			OutputTokenData(token, result, nextToken);
		}

		private static void OutputFlattenedNoteStartToken(UsfmToken token, ScrParserState state, StringBuilder result)
		{
			var topOfStack = state.Stack.Count - 1;
			var noteMarker = state.Stack[topOfStack].Marker;
			// topOfStack - 1 skips the note just pushed. Any character styles that contain the
			// note are closed with "\x*" before the note starts, and are reopened after the note
			// ends.
			string requiredCharMarkers = ContainingCharMarkers(state, topOfStack - 1);
			if (requiredCharMarkers != "")
			{
				// The outer "+" characters are trimmed, so "wj+" becomes "\wj*".
				result.Append(@"\" + requiredCharMarkers.Trim(new char[] { '+' }) + "*");
			}
			result.Append(@"\" + noteMarker);
			if (token.HasData)
			{
				result.Append(" ");
				result.Append(token.Data);
			}
		}

		private void OutputFlattenedNoteEndToken(UsfmToken token, ScrParserState state, StringBuilder result)
		{
			string endMarker = token.Marker;
			var topOfStack = state.Stack.Count - 1;
			string requiredCharMarkers = ContainingCharMarkers(state, topOfStack);

			// Generate a nested end style if there are any required containing char styles
			if (requiredCharMarkers == "")
			{
				result.Append(@"\" + endMarker);
			}
			else
			{
				result.Append(@"\" + endMarker);
				// This reopens the containing character styles after the note end. The trailing
				// space matches the form of a start marker.
				result.Append(@"\" + requiredCharMarkers.Trim(new char[] { '+' }) + " ");
			}
			OutputTokenData(token, result);
		}

		private void OutputFlattenedCharacterStartToken(UsfmToken token, UsfmToken previousToken,
			UsfmToken nextToken, UsfmToken previousDataToken, UsfmToken nextDataToken, ScrParserState state, StringBuilder result)
		{
			int topOfStack = state.Stack.Count - 1;
			// if this is a "fig" or a "tc#-#" or a "th#-#" then we ignore the "state", because that just used the last nested
			// element where we need to know the marker we are actually dealing with
			string marker = ((token.Marker == "fig") ||
				(token.Marker.StartsWith("tc", System.StringComparison.Ordinal) && token.Marker.Contains("-")) ||
				(token.Marker.StartsWith("th", System.StringComparison.Ordinal) && token.Marker.Contains("-")))
				? token.Marker :
				state.Stack[topOfStack].Marker;

			// Need to check for containing char markers since an implicit closing might
			// occur, for instance, "\em This is the \qt implicit closing quote. \w blah\w*"
			// will generate a "\qt*" marker before the start of the word.
			string requiredCharMarkers = ContainingCharMarkers(state, topOfStack - 1);

			if (requiredCharMarkers != "" && !ImmediatelyNestedOpeningMarkers(previousDataToken, previousToken, token))
			{
				// We also skip adding this end marker if the last markers would be a nested
				// opening like this "\em abcd \+dh"
				result.Append(@"\" + requiredCharMarkers.Trim(new char[] { '+' }) + "*");
			}

			// We don't want to generate actions for a nested opening marker
			if (!ImmediatelyNestedOpeningMarkers(token, nextToken, nextDataToken))
			{
				// requiredCharMarkers already ends with "+", so a w started inside wj comes out as
				// "\wj+w".
				result.Append(@"\" + requiredCharMarkers + marker);
			}
			OutputTokenData(token, result);
		}

		private static void OutputFlattenedCharacterEndToken(UsfmToken token, UsfmToken previousDataToken,
			UsfmToken nextDataToken, ScrParserState state, StringBuilder result)
		{
			string endMarker = token.Marker;

			var topOfStack = state.Stack.Count - 1;
			string requiredCharMarkers = ContainingCharMarkers(state, topOfStack);

			if (requiredCharMarkers == "")
			{
				// we want to reduce any \qt*  \+sig* or \qt*  \+sig  perms to \qt* , so we suppress those end tokens
				if (previousDataToken == null || previousDataToken.Marker == null ||
					!previousDataToken.Marker.StartsWith("+", System.StringComparison.InvariantCulture))
				{
					result.Append(@"\" + endMarker);
				}
			}
			else
			{
				// Substring(1) strips the "+" from a nested end marker such as "+w*", so inside wj
				// this writes "\wj+w*".
				result.Append(@"\" + requiredCharMarkers + endMarker.Substring(1));

				// Reopen the containing styles unless the next marker already does so
				if (nextDataToken == null || nextDataToken.Marker == null ||
					requiredCharMarkers != nextDataToken.Marker.Replace("*", "+"))
				{
					result.Append(@"\" + requiredCharMarkers.Trim(new char[] { '+' }) + " ");
				}
			}

			OutputTokenData(token, result);
		}

		private static void OutputTokenData(UsfmToken token, StringBuilder result, UsfmToken nextToken = null)
		{
			if (!token.HasData)
			{
				return; // nothing more needed
			}

			result.Append(token.Data);

			if (nextToken != null)
			{
				if (nextToken.Text == null)
				{
					result.Append(' ');
					return;
				}

				// A space is written after the data only when the next token does not already
				// begin with a space or a CRLF, so the spacing from the source is not doubled.
				if (!nextToken.Text.StartsWith("\r\n", System.StringComparison.Ordinal) &&
					!nextToken.Text.StartsWith(" ", System.StringComparison.Ordinal))
				{
					// It is in a different token, so we need to add back a space that is necessary
					result.Append(' ');
				}
			}
		}

		/// <summary>
		/// Walks down from index last while entries are character styles and joins them outermost
		/// first, each followed by "+". For a stack of wj and then w (both char), with last
		/// pointing at w, this gives "wj+w+". It returns "" when the entry at last is not a
		/// character style or last is below zero.
		/// </summary>
		private static string ContainingCharMarkers(ScrParserState state, int last)
		{
			string result = "";
			for (; last >= 0 && state.Stack[last].Type == UsfmElementTypes.Char; last--)
			{
				result = state.Stack[last].Marker + "+" + result;
			}
			return result;
		}


		/// <summary>
		/// Reverses Flatten: only the marker parts of the array are rewritten in place and the text
		/// parts are left untouched, so joining them back keeps all text. A marker emptied to ""
		/// also drops out of the join.
		/// </summary>
		public string Unflatten(string usfmText)
		{
			// split the string on the marker tokens so we have [text .. marker .. text .. marker ..]
			string[] parts = Regex.Split(usfmText, "(\\\\[-\\w\\+]+[ \\*]?)");
			for (int i = 1; i < parts.Length; i += 2)
			{
				if (IsNoteMarker(parts, i) && IsStartMarker(parts, i))
				{
					TryToNestNote(parts, i);
				}
				else if (IsCharacterMarker(parts, i))
				{
					if (IsStartMarker(parts, i))
					{
						TryToNestStartingCharacterStyle(parts, i);
					}
					else
					{
						TryToNestEndingCharacterStyle(parts, i);
					}
				}
			}
			return string.Join("", parts);
		}

		private void TryToNestNote(string[] parts, int i)
		{
			// A note can only be nested back when a character end marker comes directly before it.
			// The scan then requires the matching note end, with no other note starting first.
			// After the note end it needs a start that reopens the same character style. Only
			// whitespace may separate each pair, and then both markers are removed.
			if (IsCharacterMarker(parts, i - 2) && IsEndMarker(parts, i - 2) && !IsEndRuby(parts, i - 2))
			{
				int j;
				for (j = i + 2; j < parts.Length; j += 2)
				{
					if (IsNoteMarker(parts, j) && IsStartMarker(parts, j))
					{
						return;
					}
					else if (IsNoteMarker(parts, j) && IsEndMarker(parts, j))
					{
						if (MatchingStartEndMarkers(parts, i, j))
						{
							break;
						}
						else
						{
							return;
						}
					}
				}
				// No matching note end was found, so the markers are left as they are.
				if (j >= parts.Length)
				{
					return;
				}
				if (IsCharacterMarker(parts, j + 2) && IsStartMarker(parts, j + 2) &&
					MatchingStartEndMarkers(parts, j + 2, i - 2) &&
					parts[i - 1].Trim() == "" && parts[j + 1].Trim() == "")
				{
					parts[i - 2] = "";
					parts[j + 2] = "";
				}
			}
		}

		private void TryToNestEndingCharacterStyle(string[] parts, int i)
		{
			// This turns a combined end such as "\a+b+c*" into "\+c*\+b*\a*", closing the
			// innermost style first. A leading "+" on the combined marker is kept on the outer
			// marker only.
			void ReverseAndNest()
			{
				string marker = parts[i].Substring(1, parts[i].Length - 2);
				bool perm = marker.StartsWith("+", System.StringComparison.Ordinal);
				if (perm)
				{
					marker = marker.Substring(1);
				}
				List<string> marks = marker.Split('+').ToList();
				if (marks.Count > 1)
				{
					parts[i] = "\\+" + string.Join(@"*\+", marks.Skip(1).Reverse()) + @"*\"
						+ (perm ? "+" : "") + marks[0] + "*";
				}
			}

			if (IsCharacterMarker(parts, i) && IsEndMarker(parts, i)
				&& IsStartMarker(parts, i + 2) && parts[i + 1].Trim() == "")
			{
				// \x blah \x1 blah \x1* blah \x1* might generate the reverse order,
				// so see and clean it up.
				if (parts[i + 2].StartsWith(parts[i].TrimEnd('*') + "+", System.StringComparison.Ordinal))
				{
					// still nested, but reversed so reverse the end part to recreate
					parts[i + 2] = @"\" + parts[i + 2].Substring(parts[i].Length - 1);
					parts[i] = "";
				}
				// the end could be the reverse one of the previous start marker
				else if (parts[i].StartsWith(parts[i + 2].Trim(' ') + "+", System.StringComparison.Ordinal))
				{
					// already nested, but reversed so reverse the first marker to recreate
					parts[i] = @"\+" + parts[i].Substring(parts[i + 2].Length);
					parts[i + 2] = "";
					ReverseAndNest();
				}
				else if (parts[i].Contains("+"))
				{
					// has nested markers but not the same like "\qt1 quote\qt1*  quote \qt2 inside\qt2* \qt1 more"
					// and we can't just remove the starter like we could for simpler cases
					ReverseAndNest();
				}
			}
			else
			{
				ReverseAndNest();
			}
		}

		private void TryToNestStartingCharacterStyle(string[] parts, int i)
		{
			// This turns a combined start such as "\a+b " into "\a \+b ".
			void SplitAndNest()
			{
				string marker = parts[i].Substring(1, parts[i].Length - 2);
				bool perm = marker.StartsWith("+", System.StringComparison.Ordinal);
				if (perm)
				{
					marker = marker.Substring(1);
				}
				string[] marks = marker.Split('+');
				parts[i] = @"\" + (perm ? "+" : "") + string.Join(@" \+", marks) + " ";
			}

			int startMarkerIndex;
			// This searches back for the nearest earlier part with no "+". It may be a marker or a
			// text part.
			for (startMarkerIndex = i - 2; startMarkerIndex >= 0; startMarkerIndex -= 2)
			{
				if (!parts[startMarkerIndex].Contains("+"))
				{
					break;
				}
			}

			// If no plain opening marker is found, or the nearest plain part is an end marker or
			// text, there is no context to nest against, so the combined marker is split on its
			// own.
			if (startMarkerIndex < 0 || parts[startMarkerIndex].Contains("*") ||
				!parts[startMarkerIndex].StartsWith("\\", System.StringComparison.Ordinal))
			{
				SplitAndNest();
				return;
			}

			if (!parts[i].Contains("+") && !parts[i - 2].Contains("+"))
			{
				return;
			}

			string trimmedExtraStart = parts[startMarkerIndex].TrimEnd();
			int j;
			// This replays the markers between the opening and this one. An end removes its suffix
			// from the running open sequence, and a start appends to it. An end that does not
			// match the current suffix stops the nesting and leaves parts unchanged.
			for (j = startMarkerIndex + 2; j < i; j += 2)
			{
				string extraEnd = parts[j].Substring(1);
				if (extraEnd.EndsWith(" ", System.StringComparison.Ordinal))
				{
					extraEnd = extraEnd.Substring(0, extraEnd.Length - 1);
				}

				if (extraEnd.EndsWith("*", System.StringComparison.Ordinal))
				{
					extraEnd = extraEnd.Substring(0, extraEnd.Length - 1);

					if (trimmedExtraStart.EndsWith(extraEnd, System.StringComparison.Ordinal))
					{
						trimmedExtraStart = trimmedExtraStart.Substring(0, trimmedExtraStart.Length - extraEnd.Length);
					}
					else
					{
						return; // non-nested endings are an error so suppress nesting
					}
				}
				else
				{
					trimmedExtraStart += extraEnd;
				}
			}

			string currentMarker = parts[i].TrimEnd();

			// The running open sequence already covers currentMarker plus more, or currentMarker
			// extends it. Either way only the difference is emitted.
			if (trimmedExtraStart.StartsWith(currentMarker + "+", System.StringComparison.Ordinal))
			{
				parts[i] = @"\" + trimmedExtraStart.Substring(currentMarker.Length) + "*";
			}
			else if (currentMarker.StartsWith(trimmedExtraStart + "+", System.StringComparison.Ordinal))
			{
				parts[i] = @"\" + currentMarker.Substring(trimmedExtraStart.Length) + " ";
			}
			else
			{
				SplitAndNest();
			}
		}

		private static bool IsStartMarker(string[] parts, int i)
		{
			if (i < 0 || i >= parts.Length)
				return false;

			return !parts[i].EndsWith("*");
		}

		private static bool IsEndMarker(string[] parts, int i)
		{
			if (i < 0 || i >= parts.Length)
				return false;

			return parts[i].EndsWith("*");
		}

		private static bool IsEndRuby(string[] parts, int i)
		{
			if (i < 0 || i >= parts.Length)
				return false;

			return parts[i] == @"\rb*";
		}

		private bool IsNoteMarker(string[] parts, int i)
		{
			if (i < 0 || i >= parts.Length || parts[i].Length == 0)
				return false;

			// The last segment of a combined marker decides its type: "\a+f" is treated as an f
			// marker.
			string marker = parts[i].Substring(1).TrimEnd('*').TrimEnd(' ');
			string[] markers = marker.Split('+');
			if (markers.Length > 1)
				marker = markers[markers.Length - 1];
			return scrStylesheet.GetTag(marker).StyleType == ScrStyleType.scNoteStyle;
		}

		private bool IsCharacterMarker(string[] parts, int i)
		{
			if (i < 0 || i >= parts.Length || parts[i].Length == 0)
				return false;

			string marker = parts[i].Substring(1).TrimEnd('*').TrimEnd(' ');
			string[] markers = marker.Split('+');
			if (markers.Length > 1)
				marker = markers[markers.Length - 1];
			return scrStylesheet.GetTag(marker).StyleType == ScrStyleType.scCharacterStyle;
		}

		private static bool MatchingStartEndMarkers(string[] parts, int i, int j)
		{
			// A start marker "\x " matches only the end marker "\x*" with exactly the same name.
			return parts[j].EndsWith("*") && parts[i].Trim(' ') == parts[j].TrimEnd('*');
		}
	}
}
