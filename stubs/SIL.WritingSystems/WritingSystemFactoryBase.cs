// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// Base of the factories that make writing-system definitions of a given type; derived
	/// classes say how each kind of definition is constructed.
	/// </summary>
	public abstract class WritingSystemFactoryBase<T> where T : WritingSystemDefinition
	{
		/// <summary>
		/// Constructs an empty definition.
		/// </summary>
		protected abstract T ConstructDefinition();

		/// <summary>
		/// Constructs a definition for the tag.
		/// </summary>
		protected abstract T ConstructDefinition(string ietfLanguageTag);

		/// <summary>
		/// Constructs a copy of the definition, with its id when cloneId is set.
		/// </summary>
		protected abstract T ConstructDefinition(T ws, bool cloneId = false);
	}
}
