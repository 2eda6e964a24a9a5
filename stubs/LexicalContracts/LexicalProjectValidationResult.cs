// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// The result of checking a lexical project.
	/// </summary>
	public enum LexicalProjectValidationResult
	{
		/// <summary>The project can be used.</summary>
		Valid,
		/// <summary>No lexical project is configured.</summary>
		NotConfigured,
	}
}
