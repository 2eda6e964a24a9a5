namespace NetLoc
{
	/// <summary>
	/// A localization key with the English text to use when no translation is loaded.
	/// </summary>
	public sealed class LocKey
	{
		/// <summary>
		/// Creates a key.
		/// </summary>
		public LocKey(string key, string english)
		{
			Key = key;
			English = english;
		}

		/// <summary>
		/// The key under which translations are looked up.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// The English text.
		/// </summary>
		public string English { get; }
	}
}
