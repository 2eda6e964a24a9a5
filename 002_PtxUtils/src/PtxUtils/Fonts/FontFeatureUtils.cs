using System.Linq;

namespace PtxUtils.Fonts
{
	/// <summary>
	/// Converts font feature settings between the project's form and CSS.
	/// </summary>
	public static class FontFeatureUtils
	{
		/// <summary>
		/// Converts features written as "smcp=1,liga=0" (the project's form) into the CSS
		/// font-feature-settings form "\"smcp\" 1, \"liga\" 0". A feature with no value is on.
		/// </summary>
		public static string Convert(string features)
		{
			var parts = features.Split(',', ';')
				.Select(f => f.Trim())
				.Where(f => f.Length > 0)
				.Select(f =>
				{
					int equals = f.IndexOf('=');
					string name = equals < 0 ? f : f.Substring(0, equals).Trim();
					string value = equals < 0 ? "1" : f.Substring(equals + 1).Trim();
					return "\"" + name.Trim('"') + "\" " + value;
				});
			return string.Join(", ", parts);
		}
	}
}
