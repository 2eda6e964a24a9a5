using System;
using System.Security.Cryptography;
using System.Text;

namespace Paratext.Data
{
	public static class PortableHash
	{
		/// <summary>
		/// Create a hash code that can be set on the PTX-HashCode HTTP header.
		/// </summary>
		/// <param name="user">The user name.</param>
		/// <param name="salt">The salt, this should be the same value as what was supplied in the GetStoredSalt response (PTX-PasswordSalt) </param>
		/// <returns>The hash code that should be set on the PTX-HashCode HTTP header.</returns>
		public static string Create(string user, string salt)
		{
			// The salt goes both before and after the user name before UTF-8 encoding.
			var data = Encoding.UTF8.GetBytes(salt + user + salt);
			var hash = SHA256.Create().ComputeHash(data);
			char[] hashString = Convert.ToBase64String(hash).ToCharArray();
			// This maps Base64 to its URL-safe alphabet. The '=' padding stays, so the 32-byte
			// hash always gives 44 characters ending in one '='.
			for (int i = 0; i < hashString.Length; ++i)
			{
				if (hashString[i] == '+')
					hashString[i] = '-';
				else if (hashString[i] == '/')
					hashString[i] = '_';
			}

			return new string(hashString);
		}
	}
}
