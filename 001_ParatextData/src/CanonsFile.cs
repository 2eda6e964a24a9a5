using System.Diagnostics.CodeAnalysis;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// PersistedProjectFile for data saved in Canons.xml file in a project directory.
	/// This file should ONLY contain custom canon data; everything else should be
	/// moved to an appropriate ProjectSetting file (or, if general enough, to the
	/// general ParatextSettings file).
	/// </summary>
	public class CanonsFile : PersistedProjectFile
	{
		public const string FileName = "Canons.xml";

		private CanonsData data = null;

		private CanonsFile(ScrText scrText, string relFilePath) : base(scrText, relFilePath)
		{
			// Data is loaded as soon as the object is built, so Data is populated before Get
			// returns.
			Reload();
		}

		/// <summary>
		/// Get the file; if it doesn't exist, only create it on the first call to Save.
		/// </summary>
		[SuppressMessage("Gendarme.Rules.Design.Generic", "AvoidMethodWithMultipleStringGenericArgumentsRule",
			Justification = "Generic is our file type; string is relative path")]
		public static CanonsFile Get(ScrText scrText)
		{
			// Instances come from a per-project cache keyed by file name, so callers share one
			// CanonsFile and its Data.
			return PersistedProjectFile.FromCache<CanonsFile>(scrText, CanonsFile.FileName,
				relPath => new CanonsFile(scrText, relPath));
		}

		public CanonsData Data
		{
			get { return data; }
			set
			{
				// Replacing the data under the update lock keeps other users of the cached
				// instance from seeing a half-made change.
				using (UpdateLock(true))
				{
					data = value;
				}
			}
		}

		protected override void ReadFromDisk()
		{
			// A missing or unreadable file yields empty canon data rather than null. Data
			// therefore starts out non-null after a load.
			data = ReadFile<CanonsData>() ?? new CanonsData();
		}

		protected override void WriteToDisk()
		{
			SaveFile<CanonsData>(data);
		}
	}
}
