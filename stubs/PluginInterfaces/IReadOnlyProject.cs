// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A project a plug-in can read.
	/// </summary>
	public interface IReadOnlyProject
	{
		/// <summary>The USFM of a chapter of a book (chapter 0: the whole book); "" if the book is missing.</summary>
		string GetUSFM(int bookNum, int chapterNum);

		/// <summary>The renderings of a biblical term; guessed ones when none are stored and guesses are asked for.</summary>
		IBiblicalTermRenderings GetBiblicalTermRenderings(IBiblicalTerm term, bool fallbackToGuesses);
	}
}
