using System;
using System.Xml.Serialization;
using PtxUtils;

namespace Paratext.Data
{
	/// ----------------------------------------------------------------------------
	/// <summary>
	/// Responsible for creation and manipulation of HexId strings. 
	/// </summary>
	/// ----------------------------------------------------------------------------
	[Serializable]
	public sealed class HexId
	{
		// Special guid used to mark resource HexIds (like the std sys custom id)
		static readonly byte[] resourceGuidSuffix = new byte[] { 0xAB, 0xCD, 0xEF, 0xFF };
		/// <summary>
		/// Lengths here are in bytes of data, not hex characters.
		/// </summary>
		const int standardIdLength = 20;
		const int guestCodeIdLength = 11;	// should not exceed maximum expiry (V 3.2), even if we later allow
		// other sharing levels. For example, this would not accommodate all potential N sponsors if we
		// allowed hexids of 16 digits.
		const int dblIdLength = 8;

		/// <summary>
		/// Equality, hashing and the string form all come from these bytes.
		/// </summary>
		byte[] data;

		/// ------------------------------------------------------------------------------------

		HexId()
		{
			data = new byte[0];
		}

		/// ------------------------------------------------------------------------------------

		HexId(byte[] data)
		{
			this.data = data;
		}

		/// ------------------------------------------------------------------------------------

		HexId(string hexId)
		{
			data = StringUtils.HexToByteArr(hexId);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Value of this HexId as a string.
		/// </summary>
		/// <exception cref="ArgumentException">if HexId is not a valid hex string</exception>
		/// ------------------------------------------------------------------------------------
		[XmlText]
		public string Id
		{
			get { return ToString(); }

            set
            {
                var hexStr = value;
                // A trailing "res" is dropped and the 4 suffix bytes are appended. For example,
                // "0123res" becomes the bytes of "0123" followed by the suffix, the same value
                // FromStr gives.
                var isResourceId = CleanOldResourceIds(ref hexStr);
                var newData = StringUtils.HexToByteArr(hexStr);
                data = isResourceId ? ArrayUtils.Concat(newData, resourceGuidSuffix) : newData;
            }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Creates a new unique HexId
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public static HexId CreateNew()
		{
			// Two 16-byte GUIDs give 32 bytes, which are passed to EnsureLength with 20.
			return new HexId(ArrayUtils.EnsureLength(ArrayUtils.Concat(Guid.NewGuid().ToByteArray(), Guid.NewGuid().ToByteArray()),
				standardIdLength));
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Creates a HexId from hex string value.
		/// </summary>
		/// <param name="hexStr">hex string representation of ID</param>
		/// <returns>null if hexStr is null or empty, else new HexId.</returns>
		/// <exception cref="ArgumentException">If hexStr is not a valid hex string.</exception>
		/// ------------------------------------------------------------------------------------
		public static HexId FromStr(string hexStr)
		{
			if (String.IsNullOrEmpty(hexStr))
				return null;

			// After "res" is stripped, the remaining text must be valid hex or the constructor
			// throws.
			bool isResourceId = CleanOldResourceIds(ref hexStr);
			HexId hexId = new HexId(hexStr);
			return isResourceId ? hexId.MakeUniqueForResource() : hexId;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Creates a HexId from an int
		/// </summary>
		/// <param name="num">integer</param>
		/// <returns>HexId based on integer value.</returns>
		/// ------------------------------------------------------------------------------------
		public static HexId FromInt(int num)
		{
			// BitConverter uses the machine byte order, so on little-endian hardware FromInt(1)
			// gives bytes 01 00 00 00.
			return new HexId(BitConverter.GetBytes(num));
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Creates a HexId from a hex string, inserting client checks for validity
		/// </summary>
		/// <param name="hexStr">hex string representation of ID</param>
		/// <returns>null if hexStr is null or invalid, else new HexId.</returns>
		/// ------------------------------------------------------------------------------------
		public static HexId FromStrSafe(string hexStr)
		{
			if (hexStr == null)
				return null;

			// "res" is removed before the hex check because 'r' and 's' are not hex digits.
			// FromStr strips nothing further, so the suffix is added here.
			bool isResourceId = CleanOldResourceIds(ref hexStr);
			if (!StringUtils.IsValidHexStr(hexStr))
				return null;
			HexId hexId = FromStr(hexStr);
			return isResourceId ? hexId.MakeUniqueForResource() : hexId;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Creates HexId suitable for use by DBL.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public HexId MakeDBLId()
		{
			return new HexId(ArrayUtils.EnsureLength(data, dblIdLength));
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Creates HexId for use with resources.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public HexId MakeUniqueForResource()
		{
			// Each call appends another 4 suffix bytes, so calling it twice gives 8.
			return new HexId(ArrayUtils.Concat(data, resourceGuidSuffix));
		}

		/// <summary>
		/// Makes a shorter version of the HexId more suitable for use as a passphrase when creating
		/// guest codes. N.B. The permithex is regenerated on the server when restoring a guestcode.
		/// Note that guest code passphrases are case sensitive, but the printed guest code is not.
		/// </summary>
		public byte[] MakeGuestCodePassPhrase()
		{
			return ArrayUtils.EnsureLength(data, guestCodeIdLength);
		}

		/// ------------------------------------------------------------------------------------

		public bool Equals(HexId other)
		{
			// other must not be null, since its data is read directly. Equals(object) checks for
			// null first.
			return ArrayUtils.Equals(data, other.data);
		}

		/// ------------------------------------------------------------------------------------

		public override int GetHashCode()
		{
			return ArrayUtils.CalculateHashCode(data);
		}

		/// ------------------------------------------------------------------------------------

		public override bool Equals(object obj)
		{
			HexId otherId = obj as HexId;
			// The cast makes this a plain reference check instead of the overloaded != operator.
			return (object)otherId != null && Equals(otherId);
		}

		/// ------------------------------------------------------------------------------------

		public override string ToString()
		{
			return StringUtils.ByteArrToHex(data, true);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Two HexIds are equal if they have identical string representations.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public static bool operator ==(HexId id1, HexId id2)
		{
			// object.Equals gives true when both are null and false when only one is; otherwise it
			// compares the bytes.
			return object.Equals(id1, id2);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// If the hexStr is a resource ID prior to 592, remove the "res" from it.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		static bool CleanOldResourceIds(ref string hexStr)
		{
			int len = hexStr.Length;
			string resStr = "res";
			// Only a string longer than 3 that ends in lowercase "res" counts. "res" alone or
			// "RES" is left unchanged.
			if (len > resStr.Length && (hexStr[len - 3] == resStr[0] && hexStr[len - 2] == resStr[1] &&
				hexStr[len - 1] == resStr[2]))
			{
				hexStr = hexStr.Substring(0, hexStr.Length - 3);
				return true;
			}

			return false;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Two HexIds are unequal if they have different string representations.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public static bool operator !=(HexId id1, HexId id2)
		{
			return object.Equals(id1, id2) == false;
		}
	}
}
