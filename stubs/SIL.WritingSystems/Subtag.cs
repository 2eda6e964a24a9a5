// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// One part of a language tag (language, script, region or variant): its code and English name.
	/// </summary>
	public abstract class Subtag
	{
		internal Subtag(string code, string name)
		{
			Code = code;
			Name = name;
		}

		/// <summary>
		/// The code as it appears in a tag, in its canonical case (e.g. "en", "Latn", "US", "fonipa").
		/// </summary>
		public string Code { get; }

		/// <summary>
		/// The English name from the registry.
		/// </summary>
		public string Name { get; }
	}
}
