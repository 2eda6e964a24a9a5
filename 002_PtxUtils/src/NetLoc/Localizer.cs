using System.Globalization;

namespace NetLoc
{
	/// <summary>
	/// Gives the text for a localization key in the current UI language. No translations are
	/// loaded in this library, so the English text of the key is given.
	/// </summary>
	public class Localizer
	{
		/// <summary>
		/// The localizer of the application.
		/// </summary>
		public static Localizer Default { get; } = new Localizer("en");

		/// <summary>
		/// Creates a localizer for the given language, with no translations loaded.
		/// </summary>
		public Localizer(string languageId)
		{
			LocLanguage = new LocLanguage(languageId);
		}

		/// <summary>
		/// The language of the UI.
		/// </summary>
		public LocLanguage LocLanguage { get; }

		/// <summary>
		/// The id of the language of the UI.
		/// </summary>
		public string LanguageId => LocLanguage.Id;

		/// <summary>
		/// The text for a key.
		/// </summary>
		public string this[LocKey key] => key.English;

		/// <summary>
		/// The text for a key, by the default localizer.
		/// </summary>
		public static string Str(string key, string english)
		{
			return Default[new LocKey(key, english)];
		}

		/// <summary>
		/// The text for an English string used as its own key, by the default localizer.
		/// </summary>
		public static string Str(string english)
		{
			return Str(english, english);
		}

		/// <summary>
		/// The text for a key, by the default localizer.
		/// </summary>
		public static string Str(LocKey key)
		{
			return Default[key];
		}

		/// <summary>
		/// The name of a language in the UI language, or the id itself when it is unknown.
		/// </summary>
		public string LanguageIdToFullName(string languageId)
		{
			try
			{
				var culture = CultureInfo.GetCultureInfo(languageId);
				return string.IsNullOrEmpty(culture.EnglishName) || culture.EnglishName.Contains("Unknown") ?
					languageId : culture.EnglishName;
			}
			catch (CultureNotFoundException)
			{
				return languageId;
			}
		}

		/// <summary>
		/// Registers an updater and runs it at once for the current language.
		/// </summary>
		public void RegisterAndUpdateLocUpdater(LocUpdater updater)
		{
			updater.Update(this);
		}
	}
}
