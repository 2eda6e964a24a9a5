using System.Runtime.CompilerServices;
using NetLoc;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// Provides a filter that always returns true.
	/// </summary>
	public sealed class AllBooksFilter<T> : LocationFilter<T>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AllBooksFilter() : base(null)
		{
		}

		/// <summary>
		/// Gets the factory filter type.
		/// </summary>
		public override FactoryLocationFilterType FactoryFilterType
		{
			// Marks this as the built-in filter that accepts every item.
			get { return FactoryLocationFilterType.AllItems; }
		}

		/// <summary>
		/// Always returns true.
		/// </summary>
		public override bool Accept(T item)
		{
			// Accepts without calling a reference lookup, because the base is given null for it.
			return true;
		}

		/// <summary>
		/// Always returns true.
		/// </summary>
		public override bool AcceptReference(VerseRef reference)
		{
			return true;
		}

		public override CustomLocationFilterBase FilterState
		{
			// The state is flagged as all books, with every book set, and it carries the localized
			// name.
			get { return new CustomBookFilter(true, new BookSet(true), Description); }
		}

		/// <summary>
		/// Gets the description of the filter ("All books").
		/// </summary>
		public override string Description
		{
			// NoInlining keeps this getter a separate call, so the lookup is not folded into the
			// caller.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return Localizer.Str("LocationFilter_6", "All books"); }
		}

		/// <summary>
		/// Gets the tooltip of the filter
		/// </summary>
		public override string Tooltip { get { return Description; } }

		/// <summary>
		/// Returns a copy of this filter.
		/// </summary>
		public override LocationFilter<T> Clone()
		{
			return new AllBooksFilter<T>();
		}

		/// <inheritdoc />
		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			// Do nothing.  The filter is not based on finding box state.
		}

		/// <inheritdoc />
		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// The AllBooks filter doesn't have any interest in verse references.
			return false;
		}

		/// <summary>
		/// Indicates whether the other filter is equal to this filter.
		/// </summary>
		protected override bool Equals(LocationFilter<T> other)
		{
			// All instances are interchangeable because the filter holds no state.
			return other is AllBooksFilter<T>;
		}
	}
}
