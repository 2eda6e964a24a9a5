using System.Globalization;

namespace Paratext.Data.Encodings
{
	/// <summary>
	/// The encoders of book files and other project files.
	/// </summary>
	public static class StringEncoders
	{
		/// <summary>UTF-8.</summary>
		public static readonly StringEncoder UTF8 = new CodePageEncoder(65001);

		/// <summary>The legacy (ANSI) code page of the system's culture.</summary>
		public static readonly StringEncoder SystemDefault = new CodePageEncoder(CultureInfo.CurrentCulture.TextInfo.ANSICodePage);

		/// <summary>
		/// The encoder of a code page (65001: UTF-8).
		/// </summary>
		internal static StringEncoder GetEncoder(int codePage)
		{
			return codePage == 65001 ? UTF8 : new CodePageEncoder(codePage);
		}
	}
}
