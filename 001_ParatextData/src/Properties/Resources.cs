using System.IO;

namespace Paratext.Data.Properties
{
	/// <summary>
	/// The data files shipped inside this assembly as embedded resources.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The macrolanguage table: a header row, then one line per member language, holding the
		/// macrolanguage code and the member's code separated by a tab.
		/// </summary>
		internal static string macrolanguages
		{
			get
			{
				using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("Paratext.Data.Properties.Resources.macrolanguages")))
					return reader.ReadToEnd();
			}
		}
	}
}
