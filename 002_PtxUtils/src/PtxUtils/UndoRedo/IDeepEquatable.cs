/*
 * Generic interface for a deep equality comparison with another T.
 */
namespace PtxUtils.UndoRedo
{
	public interface IDeepEquatable<T>
	{
		bool DeepEquals(T other);
	}
}
