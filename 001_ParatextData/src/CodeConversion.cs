using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using NetLoc;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data
{
	/// ------------------------------------------------------------------------------------
	public class CCTable: IDisposable
	{
		/// <summary>CC message index meaning the output buffer was too small</summary>
		private const int ccMsgTargetBufferFull = 83;

		/// <summary>
		/// A zero handle means no table is loaded. RunInternal then returns its input unchanged.
		/// </summary>
		private IntPtr h = IntPtr.Zero;
		private int ccMsgIndex;
		private readonly ScrText scrText;
		private readonly string fileName;
		private readonly CCErrorCallback errorCallback;

		[DllImport (@"x64\cc64.dll")]
		private static extern int CCLoadTableFromBuffer(string lpszBuffer, ref IntPtr hpLoadHandle);

		[DllImport(@"x64\cc64.dll")]
		private static extern int CCReinitializeTable(IntPtr hReHandle);

		[DllImport(@"x64\cc64.dll")]
		private static extern int CCUnloadTable(IntPtr hUnlHandle);

		[DllImport(@"x64\cc64.dll")]
		private static extern int CCProcessBuffer(IntPtr hProHandle, byte[] lpInputBuffer,
			int nInBufLen, byte[] lpOutputBuffer, ref int npOutBufLen);

		/// ------------------------------------------------------------------------------------
		private delegate int CCErrorCallback(int nMsgIndex, int wParam, int lParam, ref int lpUserData);

		[DllImport(@"x64\cc64.dll")]
		private static extern int CCSetErrorCallBack(IntPtr h, CCErrorCallback ccErrorCallback);


		/// ------------------------------------------------------------------------------------
		public CCTable(ScrText scrText, string fileName)
		{
			this.scrText = scrText;
			this.fileName = fileName;
			errorCallback = LocalCCErrorCallback;
			ReadTable();
		}

		/// ------------------------------------------------------------------------------------
		private void ReadTable()
		{
			UnloadTable();

			// Any non-zero result, including the -1 from LoadConverter's catch blocks, is treated
			// as a failed load. The handle is cleared so that the table is skipped.
			if (LoadConverter(scrText.FileManager.ReadAllText(fileName)) != 0)
			{
				h = IntPtr.Zero;
				Alert.Show(string.Format(Localizer.Str("CCTable_1",
					"Error loading CC table ({0}) - table will be ignored."), fileName),
					Localizer.Str("CCTable_2", "Paratext"), AlertButtons.Ok, AlertLevel.Warning,
					AlertDefaultButton.Button1, false);
				System.Diagnostics.Trace.TraceInformation(
					"### Error loading CC table ({0}) - table will be ignored.", fileName);
			}
		}

		/// ------------------------------------------------------------------------------------
		private void UnloadTable()
		{
			// If there's no table to unload, then just return
			if (h == IntPtr.Zero)
				return;

			try
			{
				// The handle is cleared in the finally block even if unloading throws, so the
				// native table is never released twice.
				ErrorUtils.IgnoreErrors("Unloading CC table can fail", () => CCUnloadTable(h), true);
			}
			finally
			{
				h = IntPtr.Zero;
			}
		}

		/// ------------------------------------------------------------------------------------
		private int LoadConverter(string data)
		{
			try
			{
				// The handle is passed by reference because the native call stores the new table
				// handle directly in the field.
				return CCLoadTableFromBuffer(data, ref h);
			}
			catch (BadImageFormatException)
			{
				// If running a 64-bit process, then we should've been able to load the
				// 64-bit library. So the problem is more significant than just a wrong
				// architecture version of the library.
				if (Platform.ApplicationArchitecture == 64)
				{
					// The handle is cleared before rethrowing so that no half-loaded handle
					// survives.
					h = IntPtr.Zero;
					throw;
				}

				// There seems to be something wrong with the converter, so just return the
				// text unchanged.
				return -1;
			}
			catch (Exception)
			{
				// There seems to be something wrong with the converter, so just return the
				// text unchanged.
				return -1;
			}
		}

		/// ------------------------------------------------------------------------------------
		~CCTable()
		{
			// The finalizer releases the native table if Dispose was never called.
			UnloadTable();
		}

		/// ------------------------------------------------------------------------------------
		private int LocalCCErrorCallback(int nMsgIndex, int wParam, int lParam, ref int lpUserData)
		{
			// The last message index is recorded for the conversion loop to inspect. Zero means no
			// message was raised.
			ccMsgIndex = nMsgIndex;
			return 1;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Run the compiled input buffer through the conversion filter to generate the output,
		/// reloading the table and trying again if the first attempt fails.
		/// </summary>
		/// <param name="pszIn">Bytes of data to convert. The bytes should represent UTF-8
		/// encoded text.</param>
		/// <returns>The input text converted into the output target text.</returns>
		/// ------------------------------------------------------------------------------------
		public byte[] Run(byte[] pszIn)
		{
			try
			{
				return RunInternal(pszIn);
			}
			catch (Exception)
			{
				// On any failure the table is reloaded from disk and the conversion is tried once
				// more. A second failure propagates to the caller.
				ReadTable();
				return RunInternal(pszIn);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Run the compiled input buffer through the conversion filter to generate the output.
		/// </summary>
		/// <param name="pszIn">Bytes of data to convert. The bytes should represent UTF-8
		/// encoded text.</param>
		/// <returns>The input text converted into the output target text.</returns>
		/// ------------------------------------------------------------------------------------
		private byte[] RunInternal(byte[] pszIn)
		{
			if (h == IntPtr.Zero)
				return pszIn;

			// The delegate is kept in a field so that it stays alive while the native library
			// holds it.
			CCSetErrorCallBack(h, errorCallback);

			// This equals the array length, for example 100 for a 100-byte input.
			int cbInLen = pszIn.GetUpperBound(0) + 1;
			int cbOutLen = 0;

			byte[] output = null;

			// Repeat running the conversion a five times with incresing sizes for the output
			// buffer until no message indicating the output buffer is too small
			// (CCMSG_TARGET_BUFFER_FULL).
			for (int runs = 1; runs <= 5; runs++)
			{
				// The index is reset before each pass so that a message from an earlier pass is
				// not mistaken for one from this pass.
				ccMsgIndex = 0;

				// this tells the driver how big an output string to prepare for
				// make sure you give the driver enough space
				cbOutLen = ((runs + 1) * cbInLen) + 10;
				// One extra byte is allocated beyond the length reported to the driver.
				output = new byte[cbOutLen + 1];

				// The table is reinitialised so that each retry starts from the table's initial
				// state rather than from where the last pass stopped.
				CCReinitializeTable(h);
				// pass the input buffer address and length into the driver, and
				// give it the address of the output and a variable declared for
				// the length - the value is changed to the length of the output
				// string after the driver has done its thing
				CCProcessBuffer(h, pszIn, cbInLen, output, ref cbOutLen);

				if (ccMsgIndex == 0)
					break;

				// Any message other than buffer-full removes the callback. Later passes then leave
				// ccMsgIndex at 0 and the loop ends.
				if (ccMsgIndex != ccMsgTargetBufferFull)
					CCSetErrorCallBack(h, null);
			}

			// cbOutLen now holds the length the driver reported. After five buffer-full passes it
			// is whatever the last pass produced.
			List<byte> totalOutput = new List<byte>(cbOutLen + 10000);

			// Convert bare line feeds to the Windows carriage return, line feed.
			bool prevWasCR = false;
			for (int i = 0; i < cbOutLen; i++)
			{
				// A CR is inserted only before an LF that does not already follow a CR. For
				// example, "a\nb\r\nc" becomes "a\r\nb\r\nc".
				if (output[i] == 0x0A && !prevWasCR)
					totalOutput.Add(0x0D);
				totalOutput.Add(output[i]);
				prevWasCR = (output[i] == 0x0D);
			}

			return totalOutput.ToArray();
		}
		
		/// ------------------------------------------------------------------------------------
		public void Dispose()
		{
			UnloadTable();
			// Once the table has been unloaded, the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}
	}

	/// ------------------------------------------------------------------------------------
	public readonly struct WordAndPunct
	{
		public readonly string Word;
		public readonly string Punct;
		public readonly int Offset;

		/// --------------------------------------------------------------------------------
		public WordAndPunct(string word, string punct, int offset)
		{
			Word = word;
			Punct = punct;
			Offset = offset;
		}

		/// --------------------------------------------------------------------------------
		public override string ToString()
		{
			return Word + "/" + Punct + "/" + Offset;
		}
	}

	/// ------------------------------------------------------------------------------------
	public readonly struct WordAndPunctRange
	{
		/// <summary>
		/// Offset is the start of the word. The punctuation begins at Offset + WordLength, which is
		/// End.
		/// </summary>
		public readonly int Offset;
		public readonly int WordLength;
		public readonly int PunctLength;

		/// --------------------------------------------------------------------------------
		public WordAndPunctRange(int offset, int wordLength, int punctLength = 0)
		{
			Offset = offset;
			WordLength = wordLength;
			PunctLength = punctLength;
		}

		/// --------------------------------------------------------------------------------
		public int End => Offset + WordLength;

		/// --------------------------------------------------------------------------------
		public string Word(string sourceText)
		{
			return sourceText.Substring(Offset, WordLength);
		}

		/// --------------------------------------------------------------------------------
		public string Punct(string sourceText)
		{
			// The punctuation is assumed to follow the word directly. With Offset 4, WordLength 3
			// and PunctLength 1, the word is chars 4–6 and the punctuation is char 7.
			return sourceText.Substring(Offset + WordLength, PunctLength);
		}

		/// --------------------------------------------------------------------------------
		public override string ToString()
		{
			return $"{Offset}/{WordLength}/{PunctLength}";
		}
	}
}
