namespace Paratext.Data.Filters
{
	/// <summary>
	/// A filter that accepts or rejects items of type T.
	/// </summary>
	public interface IFilter<T>
	{
		/// <summary>
		/// Indicates whether the item is accepted by this filter.
		/// </summary>
		bool Accept(T item);

		/// <summary>
		/// Gets the description of the filter.
		/// </summary>
		string Description { get; }
	}
}
