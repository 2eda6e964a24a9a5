using System.Collections.Generic;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// Guesses renderings of biblical terms from the text of a project.
	/// </summary>
	public interface IRenderingsGuesser
	{
		/// <summary>
		/// Guesses and stores renderings for the terms of the given categories (all terms when
		/// the list is empty).
		/// </summary>
		void GuessAll(List<string> categories);

		/// <summary>
		/// Gets the guesses for one term without storing them; null when none can be made.
		/// </summary>
		List<string> GetGuessesForTerm(Term term);
	}
}
