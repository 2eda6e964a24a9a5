namespace Paratext.Data.Filters
{
	/// <summary>
	/// A form, supplied by the user interface, in which the user defines a custom filter.
	/// </summary>
	public interface IDefineFilterForm
	{
	}
}
