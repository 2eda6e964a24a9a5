using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// An immutable filter that accepts an item if it's already been accepted or if it passes
	/// all of the specified custom filters
	/// </summary>
	public sealed class CompoundFilter<T> : IFilter<T>
	{
		/// <summary>
		/// Constructs a compound filter from a simple list of filters.
		/// </summary>
		/// <param name="isFactoryFilter"></param>
		/// <param name="icon"></param>
		/// <param name="description"></param>
		/// <param name="filters"></param>
		public CompoundFilter(bool isFactoryFilter, object icon, string description, params FilterComponent<T>[] filters)
		 : this(isFactoryFilter, icon, description, (IEnumerable<FilterComponent<T>>)filters)
		{
		}

		/// <summary>
		/// The list of check components that when applied make up this compound filter.
		/// </summary>
		private readonly List<FilterComponent<T>> activeFilters = new List<FilterComponent<T>>();

		/// <summary>
		/// Constructs a compound filter from an enumeration of filters.
		/// </summary>
		/// <param name="isFactoryFilter"></param>
		/// <param name="icon"></param>
		/// <param name="description"></param>
		/// <param name="filters"></param>
		public CompoundFilter(bool isFactoryFilter, object icon, string description, IEnumerable<FilterComponent<T>> filters)
		{
			// Components are copied into a private list, so later changes to the caller's sequence
			// don't affect this filter.
			CustomDescription = description;
			Icon = icon;
			IsFactoryFilter = isFactoryFilter;
			foreach (FilterComponent<T> filterComponent in filters)
			{
				// A null component is rejected with ArgumentException.
				if (filterComponent == null)
					throw new ArgumentException("Filter list can not contain a null filter");
				activeFilters.Add(filterComponent);
			}
		}

		/// <summary>
		/// Gets an image that can be used to indicate the check filter.
		/// If null, a default icon is used.
		/// </summary>
		/// <value>The icon.</value>
		public object Icon { get; }

		/// <summary>
		/// Gets a description of the filter that is not automatically set
		/// based on the other encapsulated filters.
		///
		/// Use is optional, but can be useful for factory filters. e.g. not sorted best
		/// or very open
		/// </summary>
		/// <value>The custom description.</value>
		public string CustomDescription { get; }

		public bool IsFactoryFilter { get; }

		public string Description
		{
			get
			{
				// A non-empty custom description always wins over the generated one.
				if (!string.IsNullOrEmpty(CustomDescription))
					return CustomDescription;

				var description = new StringBuilder();
				// Components are ordered by ascending Priority, those with empty descriptions are
				// skipped, and the rest are joined with "; ". For example, priorities 1 "Genesis"
				// and 2 "Errors" give "Genesis; Errors".
				foreach (FilterComponent<T> fltr in activeFilters.OrderBy(f => f.Priority))
				{
					if (!string.IsNullOrEmpty(fltr.Description))
					{
						if (description.Length > 0)
							description.Append("; ");
						description.Append(fltr.Description);
					}
				}
				return description.ToString();
			}
		}

		/// <summary>
		/// Gets the active filters.
		/// </summary>
		/// <value>The active filters.</value>
		public IEnumerable<FilterComponent<T>> ActiveFilters => activeFilters;


		/// <summary>
		/// The functionality provided is used primarily for Checking, where a secondary
		/// filter may be independent of the primary, and one filter may hold a subset
		/// of filters of the seconday.
		///
		/// Returns the first filter or decendant of a filter with the given type it encounters.
		///
		/// Requires type FT to inherit from a FilterComponent&lt;T&gt; for the folowing filter component to compile.
		/// </summary>
		/// <typeparam name="FT">The filter component's type being sought</typeparam>
		/// <returns></returns>
		public FT GetFilterComponent<FT>() where FT : FilterComponent<T>
		{
			// Returns the first match in construction order, and subclasses of FT also match.
			// Returns null if nothing matches.
			return (FT)activeFilters.FirstOrDefault(af => af is FT);
		}

		/// <summary>
		/// Clone this compound filter including all components
		/// </summary>
		/// <seealso cref="FilterComponent{T}.Clone()"/>
		public CompoundFilter<T> Clone()
		{
			// Components are cloned, but the icon object is shared with the copy.
			return new CompoundFilter<T>(IsFactoryFilter, Icon, CustomDescription, activeFilters.Select(af => af.Clone()).ToArray());
		}

		/// <summary>
		/// Indicates whether a given model item is accepted by this filter
		/// </summary>
		/// <returns>
		///     <c>true</c> if it is accepted.
		/// </returns>
		/// <param name="item">The model item.</param>
		public bool Accept(T item)
		{
			// With no components this is true, so an empty filter accepts everything. Evaluation
			// stops at the first rejection.
			return activeFilters.TrueForAll(fil => fil.Accept(item));
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CompoundFilter<T> other))
				return false;
			// The custom description is compared ignoring case. Component order is ignored, and
			// Contains relies on FilterComponent equality.
			return string.Equals(CustomDescription, other.CustomDescription, StringComparison.OrdinalIgnoreCase) &&
				activeFilters.Count == other.activeFilters.Count &&
				activeFilters.TrueForAll(af => other.activeFilters.Contains(af));
		}


		public override int GetHashCode()
		{
			// Throws, so compound filters can't be keys in hashed collections.
			throw new NotImplementedException("GetHashCode is not implemented for CompoundFilter");
		}
	}
}
