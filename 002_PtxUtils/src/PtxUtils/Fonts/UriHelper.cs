using System;

namespace PtxUtils.Fonts
{
	/// <summary>
	/// Makes URIs for local files.
	/// </summary>
	public static class UriHelper
	{
		/// <summary>
		/// The file URI of a full path.
		/// </summary>
		public static Uri CreateUri(string path)
		{
			return new Uri(path, UriKind.Absolute);
		}
	}
}
