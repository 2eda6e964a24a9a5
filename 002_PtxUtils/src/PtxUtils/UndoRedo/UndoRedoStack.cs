using System.Collections.Generic;

namespace PtxUtils.UndoRedo
{
	/// <summary>
	/// The changes that can be undone and redone.
	/// </summary>
	public sealed class UndoRedoStack
	{
		private readonly Stack<UndoRedoChange> undoChanges = new Stack<UndoRedoChange>();
		private readonly Stack<UndoRedoChange> redoChanges = new Stack<UndoRedoChange>();

		/// <summary>
		/// Forgets all changes.
		/// </summary>
		public void Clear()
		{
			undoChanges.Clear();
			redoChanges.Clear();
		}
	}
}
