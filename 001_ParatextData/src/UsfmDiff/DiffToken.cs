using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.UsfmDiff
{
	/// <summary>
	/// This structure is used to record changes between two similar USFM representations
	/// of a verse or verse fragment.  Once the differences are produced, this structure
	/// records both the differences and the character data and markers or format information.
	/// This allows for improved diff display.  The Op member determines the type of change and the
	/// Type and Text members provide the underlying data so that it can easily be rebuilt into
	/// USFM (without the differences).
	/// </summary>
	public partial class DiffToken : NormalizedUsfmToken
	{
		public readonly DiffTokenOps Op;
		public readonly string Id;    // this identifier ties the diff'ed versions of the token texts together so they are
		                              // easy to mark as a pair. (They should be replaced together if a change request is
		                              // made on one of them.)

		/// <summary>
		/// Create a USFM token. (A token is normalized as far as whitespace is concerned).
		/// </summary>
		private DiffToken(UsfmToken token, DiffTokenOps op)
			: base(token.Type, token.Marker, token.Text, token.EndMarker, token.Data)
		{
			Op = op;
			// A new GUID for every token, so ids match only between tokens made from one source,
			// never between separate diff calls.
			Id = Guid.NewGuid().ToString();
			Attributes = token.Attributes;
		}

		/// <summary>
		/// Convert the DiffToken to a string for debugging only.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} {1}", Op, base.ToString());
		}

		/// <summary>
		/// Compares two sets of USFM text and produces a list of DiffTokens that represent the
		/// changes needed to produce usfm2 from usfm1.
		/// </summary>
		/// <param name="scrStylesheet">The stylesheet for parsing the data</param>
		/// <param name="scrText">The scrText from which the stylesheet was created (and from
		/// which we should take things to match, e.g. quotation marks)</param>
		/// <param name="vRef">The verse ref of the first of usfm1 and usfm2.</param>
		/// <param name="usfm1">The original usfm</param>
		/// <param name="usfm2">New usfm to match</param>
		/// <param name="getVerseTextOnly">Indicate whether the comparision should be on the
		/// verse text only, or the whole USFM of the verse(s)</param>
		/// <param name="optimizeResults">should the diff process should be asked to optimize
		/// results.</param>
		/// <returns>A list of DiffTokens that represent the changes that need to be made to
		/// usfm1 to produce usfm2.</returns>
		public static List<DiffToken> DiffUsfm(ScrStylesheet scrStylesheet, ScrText scrText, VerseRef vRef,
			string usfm1, string usfm2, bool getVerseTextOnly, bool optimizeResults = true)
		{
			CharacterCategorizer charCat = scrText.CharacterCategorizer;

			// Convert the text (just the verse text if indicated) and convert to a list of
			// USFM tokens.
			List<UsfmToken> tokens1 = GetTokens(scrText, scrStylesheet, charCat, vRef, usfm1,
				getVerseTextOnly);

			// Convert the actual text and convert to a list of USFM tokens.
			List<UsfmToken> tokens2 = GetTokens(scrText, scrStylesheet, charCat, vRef, usfm2,
				getVerseTextOnly);

			// Call the diff engine to find the difference between the list of USFM tokens
			// that represent the reference string and those that represent the actual string.
			// This is essentially an inverted diff.
			List<PtxUtils.DiffEngine.Item> res = PtxUtils.DiffEngine.Diff(tokens1, tokens2);
			List<PtxUtils.DiffEngine.Item> clean = res;

			// Clean up the formatting a little more to make things more what we expect.
			if (optimizeResults && res.Count > 0)
			{
				for (int i = 0; i < res.Count - 1; i++ )
				{
					PtxUtils.DiffEngine.Item ditem = res[i];
					// Joins a deletion with the next one when only a single whitespace token lies
					// between them. For example, a deletion at 2 of length 3 followed by one at 6
					// grows to length 4, taking in token 5.
					if (ditem.StartA + ditem.deletedA == res[i + 1].StartA - 1 &&
						tokens1[res[i + 1].StartA - 1].Text != null &&
						tokens1[res[i + 1].StartA - 1].Text.Trim() == "")
					{
						// we have a single space in between two deletions, collapse them.
						res[i] = new PtxUtils.DiffEngine.Item(ditem.StartA, ditem.StartB, ditem.deletedA + 1, ditem.insertedB + 1);
					}
				}

				clean = new List<PtxUtils.DiffEngine.Item>(res.Count);
				clean.Add(res[0]);

				// merge adjacent sections
				for (int i = 1; i < res.Count; i++ )
				{
					PtxUtils.DiffEngine.Item item = res[i], prev = res[i - 1];
					// Item at A 5 with B 3, after one at A 2 deleting 3 with B 3 inserting 0,
					// touches it and is merged into the last kept entry.
					if (item.StartA == prev.StartA + prev.deletedA && item.StartB == prev.StartB + prev.insertedB)
					{
						PtxUtils.DiffEngine.Item fin = clean[clean.Count - 1];
						clean[clean.Count - 1] = new PtxUtils.DiffEngine.Item(fin.StartA, fin.StartB, fin.deletedA + item.deletedA, fin.insertedB + item.insertedB);
					}
					else
						clean.Add(item);
				}
			}

			var retVal = new List<DiffToken>();
			int ia = 0;

			// Go through all the diff'ed items to find tokens that were said to be inserted
			// or deleted.
			for (int i = 0; i < clean.Count; i++)
			{
				PtxUtils.DiffEngine.Item it = clean[i];
				// Add in items I didn't change.
				for(; ia < it.StartB; ia++ )
					retVal.Add(new DiffToken(tokens2[ia], DiffTokenOps.Equal));

				// add in the deleted items
				for (int j = 0; j < it.deletedA; j++)
					retVal.Add(new DiffToken(tokens1[it.StartA + j], DiffTokenOps.Remove));

				// add in the new items
				for (int j = 0; j < it.insertedB; j++)
					retVal.Add(new DiffToken(tokens2[it.StartB + j], DiffTokenOps.Add));
				// ia follows positions in tokens2; deleted tokens come from tokens1 and do not
				// move it.
				ia += it.insertedB;
			}

			// Add in any remaining tokens.
			for(; ia < tokens2.Count; ia++ )
				retVal.Add(new DiffToken(tokens2[ia], DiffTokenOps.Equal));

			// Combine text tokens that are of the same tracking change type
			List<DiffToken> ret = optimizeResults ? CombineDiffTokens(retVal) : retVal;

			// verify the integrity of the diff
			if (!getVerseTextOnly)
				VerifyTokens(scrStylesheet, scrText, usfm1, usfm2, ret);

			return ret;
		}

		/// <summary>
		/// Generate a diff and append as Xml
		/// </summary>
		public static void AppendDiffXml(XmlWriter xmlw, ScrText scrText,
			int bookNum, string parentUsfm, string toDiffUsfm)
		{
			xmlw.WriteStartElement("p"); // paragraph
			xmlw.WriteStartElement("language");
			xmlw.WriteAttributeString("name", StringUtils.ToSafeText(scrText.Settings.LanguageID.Id));
			xmlw.WriteStartElement("p");

			List<DiffToken> result = DiffToken.DiffUsfm(scrText.ScrStylesheet(bookNum), scrText,
				new VerseRef(bookNum, 1, 0, scrText.Settings.Versification),
				parentUsfm ?? "", toDiffUsfm, false);
			foreach (DiffToken dt in result)
			{
				switch (dt.Op)
				{
					case DiffTokenOps.Equal:
						xmlw.WriteString(dt.ToUsfm(false, true));
						break;

					case DiffTokenOps.Add:
						xmlw.WriteStartElement("bold");
						xmlw.WriteStartElement("color");
						xmlw.WriteAttributeString("name", "red");
						xmlw.WriteString(dt.ToUsfm(false, true));
						xmlw.WriteEndElement();
						xmlw.WriteEndElement();
						break;

					case DiffTokenOps.Remove:
						xmlw.WriteStartElement("strikethrough");
						xmlw.WriteStartElement("color");
						xmlw.WriteAttributeString("name", "red");
						xmlw.WriteString(dt.ToUsfm(false, true));
						xmlw.WriteEndElement();
						xmlw.WriteEndElement();
						break;
				}
			}
			xmlw.WriteEndElement();
			xmlw.WriteEndElement();
			xmlw.WriteEndElement();
		}

		/// <summary>
		/// Generate a diff and return as Xml string (<see cref="DiffToken.AppendDiffXml"/>)
		/// </summary>
		public static string GetDiffString(ScrText scrText,
			int bookNum, string parentUsfm, string toDiffUsfm)
		{
			var sb = new StringBuilder();
			var writerSettings = new XmlWriterSettings();
			writerSettings.OmitXmlDeclaration = true;
			using (var xmlw = XmlWriter.Create(sb, writerSettings))
			{
				AppendDiffXml(xmlw, scrText, bookNum, parentUsfm, toDiffUsfm);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Gets the USFM tokens for the usfm string, optionally extracting it to be
		/// just verse text.
		/// </summary>
		private static List<UsfmToken> GetTokens(ScrText scrText, ScrStylesheet scrStylesheet,
			CharacterCategorizer charCat, VerseRef vRef, string usfm, bool getVerseTextOnly)
		{
			List<UsfmToken> tokens = UsfmToken.Tokenize(scrStylesheet, usfm, false);

			if (getVerseTextOnly)
			{
				var state = new UsfmParserState(scrText, scrStylesheet, vRef);
				var parser = new UsfmParser(scrText, scrStylesheet, tokens, state, null, false);

				var newTokens = new List<UsfmToken>();
				bool prevWasVerseText = false; // Tracks whether previous token was verse text proper
				while (parser.ProcessToken())
				{
					if (state.IsVerseText)
					{
						// The only default verse text tokens that don't belong for a
						// verse-text-only diff are the closing markers for footnotes and
						// xrefs.
						if (prevWasVerseText || !parser.Token.Marker.EndsWith("*",
							StringComparison.Ordinal))
						newTokens.Add(parser.Token);
					}

					// Updated for every token, including ones that were not kept.
					prevWasVerseText = state.IsVerseText;
				}

				return SplitUsfmTokens(charCat, newTokens);
			}

			return SplitUsfmTokens(charCat, tokens);
		}

		/// <summary>
		/// Verify that the combination of all the original tokens and all the new tokens match
		/// the inputted usfm1 and usfm2 values.
		/// </summary>
		private static void VerifyTokens(ScrStylesheet scrStylesheet, ScrText scrText, string usfm1, string usfm2, List<DiffToken> tokens)
		{
			var builder1 = new StringBuilder();
			var builder2 = new StringBuilder();
			// Build the usfm from the diff tokens: every token except added ones belongs to
			// usfm1, and every token except removed ones belongs to usfm2.
			foreach (DiffToken dt in tokens)
			{
				if (dt.Op != DiffTokenOps.Remove)
					builder2.Append(dt.ToUsfm(false, true));
				if (dt.Op != DiffTokenOps.Add)
					builder1.Append(dt.ToUsfm(false, true));
			}

			string diffUsfm1 = UsfmToken.NormalizeUsfm(scrStylesheet, builder1.ToString(), false, scrText);
			string diffUsfm2 = UsfmToken.NormalizeUsfm(scrStylesheet, builder2.ToString(), false, scrText);

			string usfm1Clean = UsfmToken.NormalizeUsfm(scrStylesheet, usfm1, false, scrText);
			string usfm2Clean = UsfmToken.NormalizeUsfm(scrStylesheet, usfm2, false, scrText);
			if (diffUsfm1.Normalize() != usfm1Clean.Normalize() || diffUsfm2.Normalize() != usfm2Clean.Normalize())
			{
				Trace.TraceInformation("Usfm1:\r\n{0}", usfm1);
				Trace.TraceInformation("Usfm2:\r\n{0}", usfm2);
				// Reported through the trace listener only; the diff result is still returned.
				Trace.Fail("Diff engine failure");
			}
		}

		/// <summary>
		/// Go through all the tokens in the given list and any adjacent tokens that are of text type and
		/// have the same diff operation should be combined into a single result DiffToken to make the usfm easier
		/// to read.
		/// </summary>
		/// <param name="diffTokens"></param>
		/// <returns></returns>
		private static List<DiffToken> CombineDiffTokens(List<DiffToken> diffTokens)
		{
			var retVal = new List<DiffToken>();
			var textBuilder = new StringBuilder();
			int curIt = 0;
			while (curIt < diffTokens.Count)
			{
				DiffToken dt = diffTokens[curIt];
				if (dt.Type == UsfmTokenType.Text)
				{
					DiffTokenOps op = dt.Op;
					// Consecutive text tokens with the same op are joined into one token.
					// Attributes and data of the joined tokens are lost.
					textBuilder.Length = 0;
					for(; curIt < diffTokens.Count; curIt++ )
					{
						dt = diffTokens[curIt];
						if (dt.Type != UsfmTokenType.Text || dt.Op != op)
							break;
						textBuilder.Append(dt.Text);
					}
					retVal.Add(new DiffToken(new UsfmToken(UsfmTokenType.Text, null, textBuilder.ToString(), null), op));
				}
				else
				{
					retVal.Add(dt);
					curIt++;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Test if the given character is considered word forming by this language.
		/// </summary>
		/// <param name="c">The character</param>
		/// <returns>True if the character is considered word forming; otherwise false.</returns>
		/// <remarks>Single character words are not considered word forming (at this time this is not very language
		/// specific, although it may some day be).</remarks>
		/// <remarks>Digits are considered word forming</remarks>
		private static bool IsWordForming(CharacterCategorizer charCat, UnicodeHelper.UCodepoint c)
		{
			// Digits count as word-forming, but any one-character word never does.
			return ((charCat.IsWordFormingCharacter(c, true) || UnicodeHelper.UCodepoint.IsDigit(c)) && !CharacterCategorizer.IsSingleCharacterWord(c));
		}
	}
}
