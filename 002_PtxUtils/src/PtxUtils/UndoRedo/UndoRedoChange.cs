/*
 * A change that can be undone and redone, with a description.
 */
namespace PtxUtils.UndoRedo
{
	public interface UndoRedoChange
	{
		void Undo();
		void Redo();
		string Description { get; }
	}
}
