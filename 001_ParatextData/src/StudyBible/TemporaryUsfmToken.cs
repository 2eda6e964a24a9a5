/*
 * Makes a new token copying another token's fields and its Attributes.
 */
using System;

namespace Paratext.Data.StudyBible
{
	internal class TemporaryUsfmToken : UsfmToken
	{
		public TemporaryUsfmToken(UsfmToken token) : base(token.Type, token.Marker, token.Text, token.EndMarker, token.Data)
		{
			Attributes = token.Attributes;
		}
	}
}
