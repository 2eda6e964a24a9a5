// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A token of USFM text with the parser state at its start.
	/// </summary>
	public interface IUSFMToken
	{
		/// <summary>The verse at the start of the token.</summary>
		IVerseRef VerseRef { get; }

		/// <summary>The token's offset in the verse text.</summary>
		int VerseOffset { get; }

		/// <summary>Whether the token is in special text.</summary>
		bool IsSpecial { get; }

		/// <summary>Whether the token is in a figure.</summary>
		bool IsFigure { get; }

		/// <summary>Whether the token is in a footnote or cross reference.</summary>
		bool IsFootnoteOrCrossReference { get; }

		/// <summary>Whether the token is Scripture.</summary>
		bool IsScripture { get; }

		/// <summary>Whether the token is metadata (not published).</summary>
		bool IsMetadata { get; }

		/// <summary>Whether the token is published vernacular text.</summary>
		bool IsPublishableVernacular { get; }
	}
}
