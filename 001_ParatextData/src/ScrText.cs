using System.Collections.Generic;
using System.Linq;
using PtxUtils;

namespace Paratext.Data
{
	public static class ScrTextCollectionExtensions
	{
		/// <summary>
		/// Find all automatic transliteration projects which target the given Scripture project.
		/// </summary>
		public static IEnumerable<ScrText> AutomaticTransliterationScrTexts(ScrText scrText)
		{
			// Only limited projects are searched, and a project only counts if the current user is
			// an administrator or team member on it.
			return ScrTextCollection.ScrTexts(IncludeProjects.Limited).Where(
				(other, i) => other.Settings.TranslationInfo.Type ==
					ProjectType.TransliterationWithEncoder &&
					other.Settings.TranslationInfo.BaseScrText == scrText &&
					other.Permissions.AmAdministratorOrTeamMember);
		}
	}

	public class SerializableProjectDateDictionary : SerializableDictionary<HexId, System.DateTime>
	{
		public SerializableProjectDateDictionary()
		{
		}
	}
}
