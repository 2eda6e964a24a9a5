// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// A writing system: the language tag it is for, and the id a repository stores it under.
	/// </summary>
	public class WritingSystemDefinition
	{
		/// <summary>
		/// An empty definition, e.g. to read an LDML file into.
		/// </summary>
		public WritingSystemDefinition()
		{
			Id = "";
			LanguageTag = "";
		}

		/// <summary>
		/// A definition for the tag (put in canonical case when it is well formed).
		/// </summary>
		public WritingSystemDefinition(string ietfLanguageTag)
		{
			Id = "";
			LanguageTag = IetfLanguageTag.TryGetParts(ietfLanguageTag, out string language, out string script,
				out string region, out string variants)
				? IetfLanguageTag.Join(language, script, region, variants)
				: ietfLanguageTag ?? "";
		}

		/// <summary>
		/// A copy of the definition; its id is copied only with cloneId.
		/// </summary>
		public WritingSystemDefinition(WritingSystemDefinition ws, bool cloneId)
		{
			Id = cloneId ? ws.Id : "";
			LanguageTag = ws.LanguageTag;
		}

		/// <summary>
		/// The id the definition is stored under: "" until a repository stores it, then its
		/// language tag (or the name of the file it was read from).
		/// </summary>
		public string Id { get; internal set; }

		/// <summary>
		/// The IETF language tag, e.g. "en-US".
		/// </summary>
		public string LanguageTag { get; internal set; }

		/// <summary>
		/// True when the definition differs from its saved copy: a new definition, or one marked by
		/// <see cref="ForceChanged"/>. Saving clears it.
		/// </summary>
		internal bool IsChanged { get; set; } = true;

		/// <summary>
		/// Marks the definition as changed, so the repository writes it on its next save.
		/// </summary>
		public void ForceChanged()
		{
			IsChanged = true;
		}
	}
}
