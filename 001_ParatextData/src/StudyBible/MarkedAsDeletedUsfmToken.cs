/*
 * Copies a token's type, marker, text, end marker and data into this subtype.
 */
namespace Paratext.Data.StudyBible
{
	internal class MarkedAsDeletedUsfmToken : UsfmToken
	{
		public MarkedAsDeletedUsfmToken(UsfmToken token)
			: base(token.Type, token.Marker, token.Text, token.EndMarker, token.Data) { }
	}
}
