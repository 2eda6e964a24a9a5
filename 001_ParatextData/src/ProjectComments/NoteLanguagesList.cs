/*
 * Root list type that NoteLanguages reads from and writes to NoteLanguages.xml.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.ProjectComments
{
	[XmlRoot("NoteLanguages")]
	public class NoteLanguagesList : List<NoteLanguage>
	{
	}
}
