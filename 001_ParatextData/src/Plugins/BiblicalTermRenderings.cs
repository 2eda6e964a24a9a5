using System.Collections.Generic;
using Paratext.PluginInterfaces;
using PtxUtils;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// Immutable holder of one term's renderings, with whether they are guessed.
	/// </summary>
	internal sealed class BiblicalTermRenderings : IBiblicalTermRenderings
	{
		/// <summary>Initializes a new instance of the <see cref="BiblicalTermRenderings"/> class.</summary>
		public BiblicalTermRenderings(string termLemma, bool isGuess, IReadOnlyList<string> renderings)
		{
			TermLemma = termLemma;
			IsGuess = isGuess;
			// The list is stored as given, not copied.
			Renderings = renderings;
		}

		/// <inheritdoc />
		public string TermLemma { get; }
		/// <inheritdoc />
		public bool IsGuess { get; }
		/// <inheritdoc />
		public IReadOnlyList<string> Renderings { get; }
	}
}
