// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// Opens the global writing-system store.
	/// </summary>
	public static class GlobalWritingSystemRepository
	{
		/// <summary>
		/// Opens the store under the base folder (null: the usual one,
		/// <see cref="GlobalWritingSystemRepository{T}.DefaultBasePath"/>) and reads its files; a
		/// file that can't be read throws.
		/// </summary>
		public static GlobalWritingSystemRepository<WritingSystemDefinition> Initialize(string basePath)
		{
			return new GlobalWritingSystemRepository<WritingSystemDefinition>(
				basePath ?? GlobalWritingSystemRepository<WritingSystemDefinition>.DefaultBasePath);
		}
	}
}
