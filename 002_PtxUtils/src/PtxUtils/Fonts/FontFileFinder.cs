using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PtxUtils.Fonts
{
	/// <summary>
	/// Finds the installed font files and styles of a font by searching the system's font folders.
	/// </summary>
	public class FontFileFinder
	{
		private static readonly string[] fontExtensions = { ".ttf", ".otf", ".ttc", ".woff", ".woff2" };

		/// <summary>
		/// The finder for this machine's font folders.
		/// </summary>
		public static FontFileFinder Default { get; } = new FontFileFinder();

		private IEnumerable<string> FontFolders()
		{
			string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			return new[]
				{
					Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
					"/usr/share/fonts", "/usr/local/share/fonts",
					Path.Combine(home, ".fonts"), Path.Combine(home, ".local", "share", "fonts")
				}
				.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f));
		}

		private static string Squeeze(string name)
		{
			return new string(name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
		}

		/// <summary>
		/// The font files whose names start with the font name (spaces and dashes ignored), the
		/// regular file first.
		/// </summary>
		public IEnumerable<string> GetFilesForFont(string fontName)
		{
			string squeezed = Squeeze(fontName);
			return FontFolders()
				.SelectMany(folder => Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
				.Where(f => fontExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()) &&
					Squeeze(Path.GetFileNameWithoutExtension(f)).StartsWith(squeezed, StringComparison.Ordinal))
				.OrderBy(f => Path.GetFileNameWithoutExtension(f).Length);
		}

		/// <summary>
		/// The style suffixes (such as " Bold") of the font families that extend the font's name.
		/// </summary>
		public IEnumerable<string> GetStylesForFont(List<string> fontFamilies, string font)
		{
			return fontFamilies
				.Where(f => f.StartsWith(font + " ", StringComparison.OrdinalIgnoreCase))
				.Select(f => f.Substring(font.Length));
		}
	}
}
