using System.Text;

namespace Paratext.Data.Encodings
{
	/// <summary>
	/// Converts text to and from the bytes of a code page (65001 for UTF-8).
	/// </summary>
	public class CodePageEncoder : StringEncoder
	{
		private readonly Encoding encoding;

		static CodePageEncoder()
		{
			// The legacy code pages (1252 and the like) come from this provider.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// The encoder of the code page.
		/// </summary>
		internal CodePageEncoder(int codePage)
		{
			encoding = Encoding.GetEncoding(codePage);
		}

		/// <summary>The code page number.</summary>
		public override string ShortName => encoding.CodePage.ToString();

		/// <summary>The code page's name.</summary>
		public override string LongName => encoding.EncodingName;

		/// <summary>The text of the bytes; a byte the code page lacks becomes a replacement character.</summary>
		public override string Convert(byte[] data, out string errorMessage)
		{
			errorMessage = null;
			return encoding.GetString(data);
		}

		/// <summary>The bytes of the text; a character the code page lacks becomes a replacement byte.</summary>
		public override byte[] Convert(string text, out string errorMessage)
		{
			errorMessage = null;
			return encoding.GetBytes(text);
		}

		/// <summary>Sets the project's Encoding setting to this code page (written when the settings are saved).</summary>
		public override void InstallInProject(ScrText scrText)
		{
			scrText.Settings.SetSetting("Encoding", ShortName);
		}

		protected override bool Equals(StringEncoder other)
		{
			return other is CodePageEncoder encoder && Equals(encoder.encoding.CodePage);
		}

		protected override bool Equals(int codePage)
		{
			return encoding.CodePage == codePage;
		}
	}
}
