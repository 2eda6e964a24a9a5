using System;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// This class represent a text selection in a Paratext Scripture document, and is based on
	/// a <see cref="ScriptureSelection"/> object.
	/// </summary>
	internal class ScriptureSelectionWrapper : IScriptureTextSelection
	{
		private readonly ScriptureSelection selection;

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptureSelectionWrapper"/> class.
		/// </summary>
		/// <param name="selection">The selection.</param>
		public ScriptureSelectionWrapper(ScriptureSelection selection)
		{
			// Null is rejected here because every property reads from the wrapped selection.
			this.selection = selection ?? throw new ArgumentNullException("selection");
			// Both references are converted once here, so later changes to the wrapped selection's
			// references are not seen through VerseRefStart and VerseRefEnd.
			VerseRefStart = PluginUtils.Convert(selection.VerseRef);
			VerseRefEnd = PluginUtils.Convert(selection.EndVerseRef);
		}

		/// <summary>
		/// Gets the verse ref for the first verse in the selection.
		/// </summary>
		public IVerseRef VerseRefStart { get; }

		/// <summary>
		/// Gets the verse ref for the last verse in the selection.
		/// </summary>
		public IVerseRef VerseRefEnd { get; }

		/// <summary>
		/// Gets the text of the selection.
		/// </summary>
		public string SelectedText => selection.SelectedText;

		/// <summary>
		/// Gets the offset within the verse where the selection starts.
		/// </summary>
		public int Offset => selection.StartPosition;

		/// <summary>
		/// Gets the text preceding the selection.
		/// </summary>
		public string BeforeContext => selection.ContextBefore;

		/// <summary>
		/// Gets the text following the selection.
		/// </summary>
		public string AfterContext => selection.ContextAfter;

		/// <summary>
		/// Determines whether the specified <see cref="ISelection"/> is equal to this
		/// instance.
		/// </summary>
		public bool Equals(ISelection other)
		{
			// Only another ScriptureSelectionWrapper can be equal; any other ISelection, including
			// one with identical values, compares unequal. All six values must match, so the same
			// text at a different offset differs.
			return other is ScriptureSelectionWrapper wrapper &&
				VerseRefStart.Equals(wrapper.VerseRefStart) &&
				VerseRefEnd.Equals(wrapper.VerseRefEnd) &&
				SelectedText == wrapper.SelectedText &&
				Offset == wrapper.Offset &&
				BeforeContext == wrapper.BeforeContext &&
				AfterContext == wrapper.AfterContext;
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		public override string ToString() => selection.ToString();
	}
}
