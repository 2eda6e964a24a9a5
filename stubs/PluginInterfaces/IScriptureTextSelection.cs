// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A selection of Scripture text.
	/// </summary>
	public interface IScriptureTextSelection : ISelection
	{
		/// <summary>The first verse of the selection.</summary>
		IVerseRef VerseRefStart { get; }

		/// <summary>The last verse of the selection.</summary>
		IVerseRef VerseRefEnd { get; }

		/// <summary>The selected text.</summary>
		string SelectedText { get; }

		/// <summary>Where the selection starts in the verse.</summary>
		int Offset { get; }

		/// <summary>The text before the selection.</summary>
		string BeforeContext { get; }

		/// <summary>The text after the selection.</summary>
		string AfterContext { get; }
	}
}
