using System;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// A filter component that is guaranteed to be a subset of its
	/// superset. All items accepted by this filter will be accepted by the other filter.
	///
	/// The number of items accepted by this filter will be equal to or less than the
	/// number of items accepted by the other.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class FilterComponent<T>
	{
		/// <summary>
		/// CompoundFilter.Clone calls this for each component.
		/// </summary>
		public abstract FilterComponent<T> Clone();

		/// <summary>
		/// Gets the priority related to filter-related sorting/grouping, given
		/// to this check in its description and in the auto-generated filter
		/// description for a collection of these checks.
		///
		/// A component with priority is sorted before another with a lower priority.
		/// </summary>
		/// <value>The priority.</value>
		public abstract int Priority { get; }

		/// <summary>
		/// Indicates whether a given model item is accepted by this filter component
		/// </summary>
		/// <returns>
		///     <c>true</c> if it is accepted.
		/// </returns>
		/// <param name="item">The model item.</param>
		public abstract bool Accept(T item);

		/// <summary>
		/// Gets the description of the filter.
		/// </summary>
		/// <value>The description.</value>
		public abstract string Description { get; }

		/// <summary>
		/// Subclasses define equality here. CompoundFilter.Equals reaches it through List.Contains.
		/// </summary>
		protected abstract bool Equals(FilterComponent<T> other);

		public override bool Equals(object obj)
		{
			// Null and non-component objects give false here, so the subclass override always
			// receives a non-null component.
			var other = obj as FilterComponent<T>;
			if (other == null)
				return false;
			return Equals(other);
		}

		public override int GetHashCode()
		{
			// Throws, so components can't be keys in Dictionary or HashSet even though Equals is
			// overridden.
			throw new NotImplementedException("FilterComponent can not be used as a key in a hashtable");
		}
	}
}
