/*
 * Abstract converter between raw bytes and text. Subclasses supply the two error-reporting
 * conversions, the names, installation into a project and both equality checks. This class adds
 * wrappers that drop the error message, uses LongName as the display text, and defines operators
 * that compare an encoder with another encoder or with a code page number.
 */
namespace Paratext.Data.Encodings
{
	public abstract class StringEncoder
	{
		public abstract string ShortName { get; }
		public abstract string LongName { get; }
		public string Convert(byte[] data)
		{
			// An empty byte array returns an empty string without calling the subclass conversion.
			if (data.Length == 0)
				return string.Empty;

			string errorMessage;
			return Convert(data, out errorMessage);
		}

		public byte[] Convert(string text)
		{
			string errorMessage;
			return Convert(text, out errorMessage);
		}

		public abstract string Convert(byte[] data, out string errorMessage);
		public abstract byte[] Convert(string text, out string errorMessage);
		public abstract void InstallInProject(ScrText scrText);
		protected abstract bool Equals(StringEncoder other);
		protected abstract bool Equals(int codePage);

		public override bool Equals(object obj)
		{
			// A boxed int goes to the code page check and another encoder goes to the encoder
			// check; anything else, including null, is unequal.
			if (obj is int)
				return Equals((int)obj);
			if (obj is StringEncoder)
				return Equals((StringEncoder)obj);
			return false;
		}

		public override string ToString()
		{
			return LongName;
		}

		public static bool operator ==(StringEncoder encoder1, StringEncoder encoder2)
		{
			// The same reference, including both null, is equal. A null left side against a
			// non-null right side is unequal. Otherwise the subclass encoder comparison decides.
			if (ReferenceEquals(encoder1, encoder2))
				return true;

			if ((object)encoder1 == null)
				return false;
			
			return encoder1.Equals(encoder2);
		}

		public static bool operator ==(StringEncoder encoder1, int codePage)
		{
			// A null encoder never equals any code page.
			return encoder1?.Equals(codePage) ?? false;
		}

		public static bool operator !=(StringEncoder encoder1, StringEncoder encoder2)
		{
			return !(encoder1 == encoder2);
		}

		public static bool operator !=(StringEncoder encoder1, int codePage)
		{
			return !(encoder1 == codePage);
		}
	}
}
