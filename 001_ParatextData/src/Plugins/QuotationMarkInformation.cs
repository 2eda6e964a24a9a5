using System.Collections.Generic;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>Provides quotation mark info (with <see cref="QuotationMarkInfo" />).</summary>
	internal sealed class QuotationMarkInformation : IQuotationMarkInfo
	{
		private readonly QuotationMarkInfo quoteInfo;

		/// <summary>Creates a QuotationMarkInformation for the given ScrText.</summary>
		public QuotationMarkInformation(ScrText scrText)
		{
			// The two flags are passed straight to QuotationMarkInfo; the levels below are read
			// from the settings it builds.
			quoteInfo = new QuotationMarkInfo(scrText.Settings, true, false);
			// At most three levels are added to each list: outer, inner and inner-inner, in that
			// order, so index 0 is always the outermost level that is set.
			List<IQuotationMarkLevel> primaryLevels = new List<IQuotationMarkLevel>(3);
			List<IQuotationMarkLevel> alternateLevels = new List<IQuotationMarkLevel>(3);

			if (quoteInfo.Quotes.IsSet)
			{
				primaryLevels.Add(new QuotationMarkLevel(quoteInfo.Quotes.Begin, quoteInfo.Quotes.End,
					quoteInfo.Continuer.Continuer));
				// An alternate level is added when this level or any deeper level has an
				// alternate, so the alternate list stays aligned by index with the primary list
				// down to the deepest alternate.
				if (quoteInfo.Quotes.HasAlternate || quoteInfo.InnerQuotes.HasAlternate ||
					quoteInfo.InnerInnerQuotes.HasAlternate)
				{
					// The alternate continuer is reported as empty when it equals the primary one,
					// so callers can tell a distinct alternate continuer from a repeated one.
					alternateLevels.Add(new QuotationMarkLevel(quoteInfo.Quotes.AltBegin, quoteInfo.Quotes.AltEnd, (
						quoteInfo.Continuer.AltContinuer != quoteInfo.Continuer.Continuer) ? 
						quoteInfo.Continuer.AltContinuer : ""));
				}
			}

			// If a level is not set, the lists simply get shorter; a deeper level can still be
			// added without a gap, which would shift its index.
			if (quoteInfo.InnerQuotes.IsSet)
			{
				primaryLevels.Add(new QuotationMarkLevel(quoteInfo.InnerQuotes.Begin, quoteInfo.InnerQuotes.End,
					quoteInfo.InnerContinuer.Continuer));
				if (quoteInfo.InnerQuotes.HasAlternate || quoteInfo.InnerInnerQuotes.HasAlternate)
				{
					alternateLevels.Add(new QuotationMarkLevel(quoteInfo.InnerQuotes.AltBegin, quoteInfo.InnerQuotes.AltEnd, (
						quoteInfo.InnerContinuer.AltContinuer != quoteInfo.InnerContinuer.Continuer) ?
						quoteInfo.InnerContinuer.AltContinuer : ""));
				}
			}

			if (quoteInfo.InnerInnerQuotes.IsSet)
			{
				primaryLevels.Add(new QuotationMarkLevel(quoteInfo.InnerInnerQuotes.Begin, quoteInfo.InnerInnerQuotes.End,
					quoteInfo.InnerInnerContinuer.Continuer));
				if (quoteInfo.InnerInnerQuotes.HasAlternate)
				{
					alternateLevels.Add(new QuotationMarkLevel(quoteInfo.InnerInnerQuotes.AltBegin, quoteInfo.InnerInnerQuotes.AltEnd, (
						quoteInfo.InnerInnerContinuer.AltContinuer != quoteInfo.InnerInnerContinuer.Continuer) ?
						quoteInfo.InnerInnerContinuer.AltContinuer : ""));
				}
			}

			PrimaryLevels = primaryLevels;
			AlternateLevels = alternateLevels;
			FirstLevelCloserClosesAllLevels = quoteInfo.QuoteClosesAllQuoteLevels;
		}

		/// <summary>Gets the primary quotation mark levels.</summary>
		public IReadOnlyList<IQuotationMarkLevel> PrimaryLevels { get; }

		/// <summary>Gets the alternate quotation mark levels (or an empty sequence if there are 
		/// none or they are not distinguishable from the primary levels).</summary>
		public IReadOnlyList<IQuotationMarkLevel> AlternateLevels { get; }

		/// <summary>Gets a value indicating whether the first quotation level closer automatically
		/// closes quotations at all levels.</summary>
		public bool FirstLevelCloserClosesAllLevels { get; }

		/// <summary>
		/// Gets a value indicating whether a new quotation continuer mark should be added at the
		/// beginning of a paragraph when the paragraph is inside a multi-paragraph quotation, or
		/// if the reference should continue across segment boundaries.
		/// </summary>
		/// <param name="inParagraphStyle">The paragraph style of the paragraph that should
		/// start with a continuer.</param>
		/// <param name="previousParagraphStyle">
		/// The paragraph style of the previous paragraph. Will be null if the paragraph
		/// just preceding the paragraph to add the continuer to is an implicit chapter
		/// or book heading paragraph.</param>
		/// <remarks>General advice is to always use QuotationMarkTagging.ContinuerFollowingHeading,
		/// as it handles all possible cases (including implicit headings that do not exist in the
		/// text) correctly.</remarks>
		public bool IsContinuerRequired(string inParagraphStyle, string previousParagraphStyle)
		{
			// The third argument is passed as null.
			return quoteInfo.IsContinuerRequired(inParagraphStyle, previousParagraphStyle, null);
		}

		/// <summary>A simple immutable quotation mark level.</summary>
		private sealed class QuotationMarkLevel : IQuotationMarkLevel
		{
			/// <summary>Creates a new quotation mark level.</summary>
			public QuotationMarkLevel(string opener, string closer, string continuer)
			{
				Opener = opener;
				Closer = closer;
				Continuer = continuer;
			}

			/// <summary>Gets the opening quote mark string.</summary>
			public string Opener { get; }

			/// <summary>Gets the closing quote mark string.</summary>
			public string Closer { get; }

			/// <summary>Gets the continuer quote mark string (if any).</summary>
			/// <remarks>If <see cref="IQuotationMarkInfo.IsContinuerRequired"/> is true for any
			/// paragraph, this is the string that the continuer at the beginning of the following
			/// paragraph should contain.</remarks>
			public string Continuer { get; }
		}
	}
}
