using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// A project's kind and, for kinds made from another project, that base project; stored in
	/// the settings as "Type:BaseName:BaseGuid" (e.g. "Standard::").
	/// </summary>
	public sealed class TranslationInfo
	{
		/// <summary>
		/// Reads the stored form.
		/// </summary>
		public TranslationInfo(string stored)
		{
			string[] parts = (stored ?? "").Split(':');
			Type = string.IsNullOrEmpty(parts[0]) ? ProjectType.Standard : new Enum<ProjectType>(parts[0]);
			BaseProjectName = parts.Length > 1 && parts[1] != "" ? parts[1] : null;
			BaseProjectGuid = parts.Length > 2 && parts[2] != "" ? HexId.FromStr(parts[2]) : null;
		}

		/// <summary>The project's kind.</summary>
		public Enum<ProjectType> Type { get; }

		/// <summary>The base project's short name, null when none.</summary>
		public string BaseProjectName { get; }

		/// <summary>The base project's id, null when none.</summary>
		public HexId BaseProjectGuid { get; }

		/// <summary>
		/// The base project when it is in the collection, else null.
		/// </summary>
		public ScrText BaseScrText => BaseProjectGuid != null ? ScrTextCollection.FindById(BaseProjectGuid, null, false, false, true) :
			BaseProjectName != null ? ScrTextCollection.Find(BaseProjectName) : null;

		/// <summary>
		/// True when this is a back translation of <paramref name="scrText"/>.
		/// </summary>
		public bool IsBackTranslationFor(ScrText scrText)
		{
			return Type == ProjectType.BackTranslation && IsDerivedFrom(scrText);
		}

		/// <summary>
		/// True when <paramref name="scrText"/> is the base project.
		/// </summary>
		public bool IsDerivedFrom(ScrText scrText)
		{
			return BaseProjectGuid != null ? BaseProjectGuid.Equals(scrText.Guid) : BaseProjectName == scrText.Name;
		}

		/// <summary>
		/// The stored form.
		/// </summary>
		public override string ToString()
		{
			return Type + ":" + BaseProjectName + ":" + BaseProjectGuid;
		}
	}
}
