using System;

namespace Paratext.Data.UsfmDiff
{
	/// <summary>
	/// Normalizes underlying string data, to properly compare USFM
	/// where "a circumflex" character != "circumflex a" character
	/// </summary>
	public class NormalizedUsfmToken : UsfmToken
	{
		/// <summary>
		/// Create a Normalized USFM token.
		/// </summary>
		public NormalizedUsfmToken(UsfmTokenType type, string marker, string text, string endMarker,
			string data = null) :
			base(type, marker, text, endMarker, data)
		{
		}

		/// <summary>
		/// Compare handling NFC normalizations
		/// </summary>
		public override bool Equals(object obj)
		{
			var token = obj as NormalizedUsfmToken;
			if (token == null)
				return false;
			if (token.Type != Type ||
				token.Text?.Normalize() != Text?.Normalize() ||
				token.Marker != Marker ||
				token.EndMarker != EndMarker ||
				token.HasData != HasData)
			{
				return false;
			}
			if (token.Data?.Normalize() != Data?.Normalize())
				return false;
			return true;
		}

		/// <summary>
		/// Compare handling NFC normalizations
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes the normalized string form, so tokens that are equal give equal hashes as
			// long as ToString reflects every field Equals compares.
			return ToString().Normalize().GetHashCode();
		}
	}
}
