/*
 * Interface mapping a font family to one file and a font name to several files.
 */
using System.Collections.Generic;

namespace PtxUtils
{
	public interface IFontLocator
	{
		string GetFontFile(string fontFamily);
		IEnumerable<string> GetFilesForFont(string fontName);
	}
}
