namespace NetLoc
{
	/// <summary>
	/// The language the localizer shows its text in.
	/// </summary>
	public sealed class LocLanguage
	{
		/// <summary>
		/// Creates a language with the given id.
		/// </summary>
		public LocLanguage(string id)
		{
			Id = id;
		}

		/// <summary>
		/// The language id, such as "en".
		/// </summary>
		public string Id { get; }
	}
}
