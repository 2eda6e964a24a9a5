/*
 * Wraps the native TECkit libraries to convert text between a legacy byte encoding (or UTF-8) and
 * UTF-16, in both directions. The constructor reads the mapping file, through the project's file
 * manager when a ScrText is given and otherwise straight from disk. LoadConverters either uses the
 * file as a compiled table, recognised by a four-byte signature, or compiles it first. Either way
 * it creates a forward and a reverse converter from the same table; their native handles stay in
 * the instance until UnloadConverters frees them through Dispose or the finalizer. Both Convert
 * methods share one growable output buffer and retry after reloading the table when an
 * OutOfMemoryException occurs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using NetLoc;
using SIL.IO;

namespace Paratext.Data.Encodings
{
	/// <summary>
	/// Access to TECkit encoding converters. For use only by the Encoding Converter.
	/// Provides conversion from a legacy encoding to Unicode and back, using either
	/// a compiled TECkit table or a TECkit source file.
	/// </summary>
	class TECKit
	{
		#region Included Windows DLLs

		/// <summary>
		/// Returns a native table address and length that must be released with
		/// TECkit_DisposeCompiled, which ConstructByCompilingTable does in its finally block.
		/// </summary>
		[DllImport("x64\\TECkit_Compiler_x86.dll")]
        private static extern int TECkit_Compile(byte[] data, Int32 len, byte doCompression, Delegate errFunc, byte[] userData, out IntPtr outTableAddress, out Int32 outLength);
		[DllImport("x64\\TECkit_Compiler_x86.dll")]
		private static extern int TECkit_DisposeCompiled(IntPtr tableAddress);

		/// <summary>
		/// The two overloads accept either a managed table image or a native table address from
		/// TECkit_Compile.
		/// </summary>
		[DllImport("x64\\TECkit_x86.dll")]
		private static extern int TECkit_CreateConverter(byte[] mapping, int mappingSize, byte mapForward, TECKit_EncodingForm sourceForm, TECKit_EncodingForm targetForm, out IntPtr converter);
		[DllImport("x64\\TECkit_x86.dll")]
		private static extern int TECkit_CreateConverter(IntPtr tableAddress, int tableSize, byte mapForward, TECKit_EncodingForm sourceForm, TECKit_EncodingForm targetForm, out IntPtr converter);
		[DllImport("x64\\TECkit_x86.dll")]
		private static extern int TECkit_DisposeConverter(IntPtr converterAddress);
		[DllImport("x64\\TECkit_x86.dll")]
		private static extern int TECkit_ResetConverter(IntPtr converterAddress);
		/// <summary>
		/// The last argument tells TECkit the input is complete; callers pass 1, so each call
		/// converts the whole input at once.
		/// </summary>
		[DllImport("x64\\TECkit_x86.dll")]
		private static extern int TECkit_ConvertBuffer(IntPtr converter, byte[] inBuffer, int inLength, out int inUsed, byte[] outBuffer, int outLength, out int outUsed, byte inputIsComplete);
		#endregion

		private IntPtr converterAddress = IntPtr.Zero;
		private IntPtr reverseConverterAddress = IntPtr.Zero;
		/// <summary>
		/// Shared by both conversion directions; it is only ever replaced by a larger array, so
		/// after the first growth it never shrinks.
		/// </summary>
		private byte[] buffer = new byte[65536];
		private readonly string fileName;
		/// <summary>
		/// Both forms may be switched to UTF-8 input by the fallback in the Construct methods; the
		/// reverse converter uses them swapped.
		/// </summary>
		private TECKit_EncodingForm inForm;
		private TECKit_EncodingForm outForm;
		private static readonly Encoding utf16Encoding = Encoding.GetEncoding("utf-16");
		/// <summary>
		/// The low byte of a status holds the basic result and the second byte holds warning flags.
		/// </summary>
		const int kStatusMask_Basic = 0xFF;
		const int kStatusMask_Warning = 0xFF00;
		const int kStatus_OutputBufferFull = 1;
		const int kStatus_UsedReplacement = 0x0100;
		private readonly ScrText scrText;

		/// <summary>
		/// Open the specified (TECKit mapping) file ready to convert, with the relevant
		/// input and output encoding forms.
		/// </summary>
		public TECKit(string fileName, bool unicodeToUnicode, ScrText scrText = null)
		{
			this.fileName = fileName;
			this.scrText = scrText;
			// The output form is always UTF-16LE, which matches utf16Encoding, since .NET's
			// "utf-16" encoding is little-endian.
			if (unicodeToUnicode)
			{
				inForm = TECKit_EncodingForm.UTF8;
				outForm = TECKit_EncodingForm.UTF16LE;
			}
			else
			{
				inForm = TECKit_EncodingForm.Bytes;
				outForm = TECKit_EncodingForm.UTF16LE;
			}
			// Throws if the file is neither a valid compiled table nor compilable source, so
			// construction fails.
			LoadConverters();
		}

		/// <summary>
		/// Release the converters when finalized.
		/// </summary>
		~TECKit()
		{
			// Frees the native converters if Dispose was never called; UnloadConverters zeroes the
			// handles, so running after Dispose does nothing more.
			UnloadConverters();
		}

		/// <summary>
		/// Convert a block of data to Unicode.
		/// </summary>
		public string Convert(byte[] inBuffer, out string errorMessage)
		{
			// On an OutOfMemoryException both converters are rebuilt from the file and the
			// conversion is tried again; a second failure propagates.
			try
			{
				// try first with the current table
				return ConvertInternal(inBuffer, out errorMessage);
			}
			catch (OutOfMemoryException)
			{
				// now try reloading the table
				ReloadTable();
				return ConvertInternal(inBuffer, out errorMessage);
			}
		}

		public byte[] Convert(string text, out string errorMessage)
		{
			try
			{
				// try first with the current table
				return ConvertInternal(text, out errorMessage);
			}
			catch (OutOfMemoryException)
			{
				// now try reloading the table
				ReloadTable();
				return ConvertInternal(text, out errorMessage);
			}
		}

		private string ConvertInternal(byte[] inBuffer, out string errorMessage)
		{
			errorMessage = null;

			// Sizes the output at 4 bytes per input byte plus 512, e.g. 1000 input bytes need 4512
			// bytes, which the initial 64 KiB buffer already covers.
			int bufferLength = 4 * inBuffer.Length + 512;
			if (bufferLength > buffer.Length)
			{
				buffer = new byte[bufferLength];
			}
			// Clears any state left in the converter by an earlier call before converting fresh
			// input.
			TECkit_ResetConverter(converterAddress);
			int inUsed, outUsed;
			int status = TECkit_ConvertBuffer(converterAddress, inBuffer, inBuffer.Length, out inUsed, buffer, buffer.Length, out outUsed, 1);
			if (status < 0)
			{
				throw new Exception(string.Format(Localizer.Str("TECKit_1", "{0}: TECkit conversion failed ({1}) - {2}"), fileName, status, GetDescriptionForStatus(status)));
			}
			else if ((status & kStatusMask_Basic) == kStatus_OutputBufferFull)
			{
				// Doubles the buffer (65536 to 131072) and reruns the whole conversion through the
				// public Convert, whose size check will not shrink the new buffer.
				buffer = new byte[2 * buffer.Length];
				return Convert(inBuffer, out errorMessage);
			}
			else if ((status & kStatusMask_Warning) == kStatus_UsedReplacement)
			{
				errorMessage = Localizer.Str("TECKit_2", "Some characters in the file could not be converted. They have been replaced with question marks.");
			}
			// Clears the warning bits, already reported above, so any remaining nonzero basic
			// status is treated as a failure.
			status &= ~kStatusMask_Warning;		// we deal with this above
			if (status != 0)
			{
				throw new Exception(string.Format(Localizer.Str("TECKit_3", "{0}: TECkit conversion failed ({1}) - {2}"), fileName, status, GetDescriptionForStatus(status)));
			}
			// Only the first outUsed bytes are valid output; the rest of the shared buffer may
			// hold data from earlier calls.
			var result = utf16Encoding.GetString(buffer, 0, outUsed);
			// A U+FFFD replacement character in the decoded text is reported the same way as
			// TECkit's replacement warning.
			if (result.IndexOf('\xFFFD') != -1)
			{
				errorMessage = Localizer.Str("TECKit_4", "Some characters in the file could not be converted. They have been replaced with question marks.");
			}
			return result;
		}

		private byte[] ConvertInternal(string text, out string errorMessage)
		{
			errorMessage = null;

			// Allows 8 output bytes per UTF-16 char plus 512, e.g. 100 characters need 1312 bytes.
			int bufferLength = 8 * text.Length + 512;
			if (bufferLength > buffer.Length)
			{
				buffer = new byte[bufferLength];
			}
			// The reverse converter's source form is UTF-16LE, so the string is encoded to
			// little-endian bytes first.
			byte[] textBuffer = utf16Encoding.GetBytes(text);
			TECkit_ResetConverter(reverseConverterAddress);
			int inUsed, outUsed;
			int status = TECkit_ConvertBuffer(reverseConverterAddress, textBuffer, textBuffer.Length, out inUsed, buffer, buffer.Length, out outUsed, 1);
			if (status < 0)
			{
				throw new Exception(string.Format(Localizer.Str("TECKit_5", "{0}: TECkit conversion failed ({1}) - {2}"), fileName, status, GetDescriptionForStatus(status)));
			}
			else if ((status & kStatusMask_Basic) == kStatus_OutputBufferFull)
			{
				buffer = new byte[2 * buffer.Length];
				return Convert(text, out errorMessage);
			}
			else if ((status & kStatusMask_Warning) == kStatus_UsedReplacement)
			{
				errorMessage = Localizer.Str("TECKit_6", "Some characters in the edited text could not be converted. They have been replaced with question marks.");
			}
			status &= ~kStatusMask_Warning;     // we deal with this above
			if (status != 0)
			{
				throw new Exception(string.Format(Localizer.Str("TECKit_7", "{0}: TECkit conversion failed ({1}) - {2}"), fileName, status, GetDescriptionForStatus(status)));
			}
			// Copies the output out because the shared buffer is reused by later conversions.
			byte[] result = new byte[outUsed];
			Array.Copy(buffer, result, outUsed);
			return result;
		}

		public void Dispose()
		{
			UnloadConverters();
		}

		/// <summary>
		/// Work out whether we've got a TECkit source file or a compiled
		/// TECkit table, and take appropriate action.
		/// </summary>
		private void LoadConverters()
		{
			var rawData = scrText != null
				? scrText.FileManager.ReadAllBytes(fileName)
				: RobustFile.ReadAllBytes(fileName);
			// Files of at least four bytes starting with either compiled-table signature are used
			// directly; anything else, including shorter files, is passed to the compiler.
			if (rawData.Length >= 4 && ((rawData[0] == 'z' && rawData[1] == 'Q' && rawData[2] == 'm' && rawData[3] == 'p') ||
				(rawData[0] == 'q' && rawData[1] == 'M' && rawData[2] == 'a' && rawData[3] == 'p')))
				ConstructFromCompiledTable(rawData);
			else
				ConstructByCompilingTable(rawData);
		}

		/// <summary>
		/// Error recovery - unload and load the converters again.
		/// </summary>
		private void ReloadTable()
		{
			// Any UTF-8 fallback chosen earlier stays in inForm, so the reload starts from those
			// forms.
			UnloadConverters();
			LoadConverters();
		}

		/// <summary>
		/// Get the converter ready to convert using the given compiled encoding table.
		/// </summary>
		private void ConstructFromCompiledTable(byte[] table)
		{
			converterAddress = IntPtr.Zero;
			reverseConverterAddress = IntPtr.Zero;
			// A -1 result means the table does not match the requested forms; the retry switches
			// to UTF-8 input, and the change persists in the fields for the reverse converter and
			// later reloads.
			int returnCode = TECkit_CreateConverter(table, table.Length, 1, inForm, outForm, out converterAddress);
			if (returnCode == -1)
			{
				// TECKit_OK = 0   -1 means incompatible source and target forms
				// try again with a UTF8 source form
				inForm = TECKit_EncodingForm.UTF8;
				outForm = TECKit_EncodingForm.UTF16LE;
				returnCode = TECkit_CreateConverter(table, table.Length, 1, inForm, outForm, out converterAddress);
			}
			if (returnCode != 0)
			{
				throw new Exception(string.Format("(a) " + Localizer.Str("TECKit_8", "{0}: Invalid TECkit table ({1}) - {2}"), fileName, returnCode, GetDescriptionForStatus(returnCode)));
			}
			// Passing 0 for mapForward with the forms swapped builds the converter that turns
			// UTF-16LE back into the input form.
			returnCode = TECkit_CreateConverter(table, table.Length, 0, outForm, inForm, out reverseConverterAddress);
			if (returnCode != 0)
			{
				throw new Exception(string.Format("(b) " + Localizer.Str("TECKit_9", "{0}: Invalid TECkit table ({1}) - {2}"), fileName, returnCode, GetDescriptionForStatus(returnCode)));
			}
		}

		/// <summary>
		/// Compile the given TECkit source image and get the appropriate converter
		/// ready to use.
		/// </summary>
		private void ConstructByCompilingTable(byte[] source)
		{
			converterAddress = IntPtr.Zero;
			reverseConverterAddress = IntPtr.Zero;
			// Compiles with compression enabled and no error callback or user data, so only the
			// return code reports a failure.
			int returnCode = TECkit_Compile(source, source.Length, 1, null, null, out var tableAddress, out var tableLength);
			if (returnCode != 0)
			{
				throw new Exception(string.Format("(c) " + Localizer.Str("TECKit_10", "{0}: Invalid TECkit table ({1}) - {2}"), fileName, returnCode, GetDescriptionForStatus(returnCode)));
			}
			try
			{
				returnCode = TECkit_CreateConverter(tableAddress, tableLength, 1, inForm, outForm, out converterAddress);
				if (returnCode == -1)
				{
					// TECKit_OK = 0   -1 means incompatible source and target forms
					// try again with a UTF8 source form
					inForm = TECKit_EncodingForm.UTF8;
					outForm = TECKit_EncodingForm.UTF16LE;
					returnCode = TECkit_CreateConverter(tableAddress, tableLength, 1, inForm, outForm, out converterAddress);
				}
				if (returnCode != 0)
				{
					throw new Exception(string.Format("(d) " + Localizer.Str("TECKit_11", "{0}: Invalid TECkit table ({1}) - {2}"), fileName, returnCode, GetDescriptionForStatus(returnCode)));
				}
				returnCode = TECkit_CreateConverter(tableAddress, tableLength, 0, outForm, inForm, out reverseConverterAddress);
				if (returnCode != 0)
				{
					throw new Exception(string.Format("(e) " + Localizer.Str("TECKit_12", "{0}: Invalid TECkit table ({1}) - {2}"), fileName, returnCode, GetDescriptionForStatus(returnCode)));
				}
			}
			finally
			{
				// Runs on success and failure alike, so the compiled table is freed even when
				// creating a converter throws.
				TECkit_DisposeCompiled(tableAddress);
			}
		}

		/// <summary>
		/// Get a description of the given TECkit status code.
		/// </summary>
		[ExcludeFromCodeCoverage]
		private static string GetDescriptionForStatus(int status)
		{
			// Negative codes come from TECkit; any other value, including leftover positive status
			// bits, gives "Unknown error".
			switch (status)
			{
				case -1:
					return "inForm or outForm parameter doesn't match mapping (bytes/Unicode mismatch)";

				case -2:
					return "can't initiate a conversion, as the converter is already in the midst of an operation";

				case -3:
					return "converter object is corrupted (or not really a TECkit_Converter at all)";

				case -4:
					return "compiled mapping data is not recognizable";

				case -5:
					return "compiled mapping is not a version we can handle";

				case -6:
					return "an internal error has occurred";

				case -7:
					return "couldn't find the requested name in the compiled mapping";

				case -8:
					return "bad input data (lone surrogate, incomplete UTF8 sequence)";

				case -9:
					return "mapping compilation failed (syntax errors, etc)";

				case -10:
					return "unable to allocate required memory";

				default:
					return "Unknown error";
			}
		}

		/// <summary>
		/// Dispose of any converters we've got.
		/// </summary>
		private void UnloadConverters()
		{
			// Each handle is zeroed after disposal, so repeated calls from ReloadTable, Dispose
			// and the finalizer never free a converter twice.
			if (converterAddress != IntPtr.Zero)
			{
				TECkit_DisposeConverter(converterAddress);
				converterAddress = IntPtr.Zero;
			}
			if (reverseConverterAddress != IntPtr.Zero)
			{
				TECkit_DisposeConverter(reverseConverterAddress);
				reverseConverterAddress = IntPtr.Zero;
			}
		}
	}
}
