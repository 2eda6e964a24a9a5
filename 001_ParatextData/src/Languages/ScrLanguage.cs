namespace Paratext.Data.Languages
{
	/// <summary>
	/// The language of a project's text.
	/// </summary>
	public class ScrLanguage
	{
		/// <summary>
		/// Tells which characters of the language form words and which are punctuation.
		/// </summary>
		public CharacterCategorizer CharacterCategorizer { get; } = new CharacterCategorizer();
	}
}
