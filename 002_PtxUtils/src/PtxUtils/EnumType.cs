namespace PtxUtils
{
	/// <summary>
	/// Base of the classes whose values are the static <see cref="Enum{T}"/> fields they declare.
	/// It holds nothing; it only marks a class as usable as the type argument of Enum.
	/// </summary>
	public abstract class EnumType
	{
		/// <summary>
		/// Only derived classes are built (and these usually never are).
		/// </summary>
		protected EnumType()
		{
		}
	}
}
