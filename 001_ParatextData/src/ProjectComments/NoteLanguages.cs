using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Paratext.Data.Languages;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// A project may have a set of custom languages that are shared by all notes.
	/// These can be stored in a separate collection that is serialized into a separate file.
	/// </summary>
	public class NoteLanguages : PersistedProjectFile
	{
		public const string noteLanguagesFile = "NoteLanguages.xml";

		private Dictionary<string, NoteLanguage> noteLanguages;
		private List<ILanguage> otherProjectLanguages;
		private readonly object syncObject = new object();

		/// <summary>
		/// Construct a new instance of a collection of note languages for the given project ScrText.
		/// </summary>
		private NoteLanguages(ScrText scrText) : base(scrText, noteLanguagesFile)
		{
			Reload();
		}

		public static NoteLanguages Get(ScrText scrText)
		{
			// One cached instance per project Guid; the constructor loads it from disk.
			return FromCache(scrText.Guid.ToString(), () => new NoteLanguages(scrText));
		}

		public void AddLanguage(string languageId, string languageName, string fontName, int fontSize, string fontFeatures, string htmlLanguage, bool rightToLeft)
		{
			// With no id, the name becomes the key. An existing key is kept, not overwritten.
			var id = languageId ?? languageName;
			if (noteLanguages.ContainsKey(id))
			{
				Trace.TraceWarning("Attempted to add existing language ({0}) to notes languages", id);
				return;
			}

			var noteLang = new NoteLanguage
			{
				Id = id,
				LanguageId = languageId,
				DisplayName = languageName,
				FontName = fontName,
				FontSize = fontSize,
				FontFeatures = fontFeatures,
				HtmlLang = htmlLanguage,
				RightToLeft = rightToLeft
			};
			using (UpdateLock(true))
			{
				noteLanguages.Add(id, noteLang);
			}

			// The cached other-project list is cleared so it is rebuilt excluding the new entry.
			otherProjectLanguages = null; // If an id or name matched a another project lang, remove it now.
		}

		public IEnumerable<ILanguage> AllLanguages
		{
			get
			{
				// Order: project language, then note languages, then other projects' languages.
				yield return ScrText.Language; // Main project Scripture language.
				foreach (var lang in noteLanguages.Values)
					yield return lang;
				foreach (var lang in OtherProjectLanguages)
					yield return lang;
			}
		}

		private List<ILanguage> OtherProjectLanguages
		{
			get
			{
				lock (syncObject)
				{
					if (otherProjectLanguages == null)
					{
						otherProjectLanguages = new List<ILanguage>();
						// Skips languages sharing this project's display name, ids already known,
						// and display names already used as note keys.
						foreach (var lightWeightText in from st in ScrTextCollection.ScrTextsWithUniqueLanguages(true)
							where st.DisplayLanguageName != scrText.DisplayLanguageName
							&& !IsKnownLanguage(st.Language.Id)
							&& !noteLanguages.ContainsKey(st.DisplayLanguageName)
							select st)
							otherProjectLanguages.Add(lightWeightText.Language);
					}
				}

				return otherProjectLanguages;
			}
		}

		protected override void ReadFromDisk()
		{
			// A missing file gives an empty set; duplicate Ids in the file make Add throw.
			var notedLangs = ReadFile<NoteLanguagesList>() ?? new NoteLanguagesList();
			noteLanguages = new Dictionary<string, NoteLanguage>(notedLangs.Count);
			foreach (var lang in notedLangs)
				noteLanguages.Add(lang.Id, lang);
		}

		protected override void WriteToDisk()
		{
			var notedLangs = new NoteLanguagesList();
			notedLangs.AddRange(noteLanguages.Values);
			SaveFile(notedLangs);
		}

		/// <summary>
		/// Is the specified language Id a known language either already persisted or is the project
		/// and hence not something that should be overridden.
		/// </summary>
		public bool IsKnownLanguage(string languageId)
		{
			return scrText.Language.Id == languageId || noteLanguages.Keys.Contains(languageId);
		}
	}
}
