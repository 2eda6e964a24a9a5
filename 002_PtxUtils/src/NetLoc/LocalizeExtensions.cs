namespace NetLoc
{
	/// <summary>
	/// Localizing a string in place.
	/// </summary>
	public static class LocalizeExtensions
	{
		/// <summary>
		/// The text of the English string in the UI language, looked up under the key prefix plus
		/// "_" plus the English text.
		/// </summary>
		public static string Localize(this string english, string keyPrefix)
		{
			return Localizer.Str(keyPrefix + "_" + english, english);
		}
	}
}
