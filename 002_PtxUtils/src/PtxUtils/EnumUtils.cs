using System;

namespace PtxUtils
{
	/// <summary>
	/// Helpers for C# enums.
	/// </summary>
	public static class EnumUtils
	{
		/// <summary>
		/// The enum value named by the string (case is ignored, surrounding spaces too); throws
		/// ArgumentException for a name T doesn't have.
		/// </summary>
		public static T ParseString<T>(string str) where T : struct, Enum
		{
			return Enum.Parse<T>(str.Trim(), true);
		}
	}
}
