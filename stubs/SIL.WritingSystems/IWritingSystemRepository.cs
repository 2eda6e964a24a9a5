// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// A store of writing-system definitions, looked up by id.
	/// </summary>
	public interface IWritingSystemRepository<T> where T : WritingSystemDefinition
	{
		/// <summary>
		/// Finds the definition stored under the id (any case); false when there is none.
		/// </summary>
		bool TryGet(string id, out T ws);

		/// <summary>
		/// True when the definition can be stored (it has a well-formed language tag).
		/// </summary>
		bool CanSet(T ws);

		/// <summary>
		/// Stores the definition under its id (its language tag when it has none yet), replacing
		/// any other definition with that id. It is written on the next <see cref="Save"/>.
		/// </summary>
		void Set(T ws);

		/// <summary>
		/// Removes the definition with the id, if any; its file goes on the next <see cref="Save"/>.
		/// </summary>
		void Remove(string id);

		/// <summary>
		/// Writes the changed definitions and deletes the files of removed ones.
		/// </summary>
		void Save();
	}
}
