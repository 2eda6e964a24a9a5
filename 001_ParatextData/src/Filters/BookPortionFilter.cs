using System.Collections.Generic;
using System.Linq;
using Paratext.Data.ProjectProgress;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// Provides a filter for a book portion that includes verse references
	/// </summary>
	public sealed class BookPortionFilter<T> : LocationFilter<T>
	{
		private readonly BookPriority bookPortion;
		private readonly List<BBBCCCRange> refRanges = new List<BBBCCCRange>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bookPortion">A book and the chapters within the book to list. This may also include verse references</param>
		/// <param name="refForItem">Function to find related references for a findable record</param>
		public BookPortionFilter(BookPriority bookPortion, GetReferencesHandler refForItem) : base(refForItem)
		{
			// Ranges are built from this portion only in Initialize; until then no reference is
			// accepted.
			this.bookPortion = bookPortion;
		}

		/// <summary>
		/// Get the tooltip of the filter.
		/// </summary>
		public override string Tooltip { get { return bookPortion.ToString(); } }

		public override CustomLocationFilterBase FilterState
		{
			// The saved state records only the book, so the chapter selection is lost when the
			// filter is restored.
			get { return new CustomBookFilter(false, new BookSet(bookPortion.BookNum), null); }
		}

		/// <summary>
		/// Returns a copy of this filter.
		/// </summary>
		public override LocationFilter<T> Clone()
		{
			// The clone starts with empty ranges and must be initialized before use.
			return new BookPortionFilter<T>(bookPortion, refForItem);
		}

		/// <inheritdoc />
		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			// Do nothing.  Not like the TargetScriptureDB-based filters.
		}

		/// <inheritdoc />
		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// The book portion filter doesn't have any interest in verse references.
			return false;
		}

		/// <summary>
		/// Indicates whether the filter accepts the given reference.
		/// </summary>
		public override bool AcceptReference(VerseRef reference)
		{
			int refBBBCCC = reference.BBBCCC * 1000;
			// Matching is on book and chapter; verse numbers in the portion play no part here.
			return refRanges.Exists(delegate(BBBCCCRange rr) { return rr.Start <= refBBBCCC && refBBBCCC <= rr.End; });
		}

		/// <summary>
		/// Indicates whether the other filter is equal to this filter.
		/// </summary>
		protected override bool Equals(LocationFilter<T> other)
		{
			BookPortionFilter<T> pf = other as BookPortionFilter<T>;
			// Equality depends only on the computed ranges, so two filters compare equal before
			// either is initialized.
			return pf != null && ListUtils.ListsContainSameValues(pf.refRanges, refRanges);
		}

		/// <inheritdoc />
		public override bool Accept(T item)
		{
			// An item with no references is rejected.
			return refForItem(item).Any(AcceptReference);
		}

		/// <summary>
		/// Gets a description of the filter.
		/// </summary>
		public override string Description
		{
			get
			{
				return bookPortion.ToString();
			}
		}

		/// <summary>
		/// Gets the filter type. Book portion filters are custom filters.
		/// </summary>
		public override bool IsFactoryFilter => false;

		public override void Initialize(IEnumerable<ScrText> scrTexts)
		{
			refRanges.Clear();
			// The list is cleared first so calling Initialize again leaves no stale ranges.
			refRanges.AddRange(BBBCCCRange.CreateRangesFromPortion(bookPortion));
		}
	}
}
