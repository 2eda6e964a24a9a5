using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Paratext.Data.Repository.CommandClient
{
	/// <summary>
	/// A client of Mercurial's command server (`hg serve --cmdserver pipe`): one hg process that
	/// runs many commands, each sent through its standard input.
	/// </summary>
	public sealed class CommandClient : IDisposable
	{
		private Process server;
		private Stream toServer;
		private Stream fromServer;

		/// <summary>
		/// Starts the command server of the hg executable at <paramref name="hgPath"/>, on
		/// <paramref name="repository"/> (none when empty), with the given encoding and
		/// configuration values (none when null).
		/// </summary>
		public CommandClient(string repository, string encoding, IDictionary<string, string> configs, string hgPath)
		{
			StringBuilder args = new StringBuilder("serve --cmdserver pipe --config ui.interactive=False");
			if (!string.IsNullOrEmpty(repository))
				args.AppendFormat(" --repository \"{0}\"", repository);
			foreach (KeyValuePair<string, string> config in configs ?? new Dictionary<string, string>())
				args.AppendFormat(" --config \"{0}={1}\"", config.Key, config.Value);

			ProcessStartInfo startInfo = new ProcessStartInfo(hgPath, args.ToString())
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			startInfo.Environment["HGPLAIN"] = "1";
			startInfo.Environment["HGENCODING"] = encoding ?? "utf-8";
			try
			{
				server = Process.Start(startInfo);
			}
			catch (Exception e)
			{
				throw new ServerException("Could not start the Mercurial command server: " + e.Message);
			}
			server.ErrorDataReceived += (sender, e) => { };
			server.BeginErrorReadLine();
			toServer = server.StandardInput.BaseStream;
			fromServer = server.StandardOutput.BaseStream;

			// The server first says hello on its output channel, naming what it can do.
			ReadChunk(out char channel, out byte[] hello);
			if (channel != 'o' || !Encoding.UTF8.GetString(hello).Contains("runcommand"))
				throw new ServerException("The Mercurial command server did not answer as expected.");
		}

		/// <summary>
		/// True while the server process runs.
		/// </summary>
		public bool IsRunning => server != null && !server.HasExited;

		/// <summary>
		/// Runs one command (arguments written as on hg's command line) on
		/// <paramref name="repository"/> (none when empty) and gives what it printed and returned.
		/// Relative paths are taken from the repository's folder, when it exists.
		/// </summary>
		public CommandResult GetCommandOutput(string repository, string args)
		{
			List<string> argv = SplitArguments(args);
			if (!string.IsNullOrEmpty(repository))
				argv.InsertRange(0, new[] { "--repository", repository });
			if (Directory.Exists(repository))
				argv.InsertRange(0, new[] { "--cwd", repository });

			MemoryStream output = new MemoryStream();
			MemoryStream error = new MemoryStream();
			try
			{
				byte[] command = Encoding.UTF8.GetBytes(string.Join("\0", argv));
				byte[] header = Encoding.ASCII.GetBytes("runcommand\n");
				toServer.Write(header, 0, header.Length);
				toServer.Write(BigEndian(command.Length), 0, 4);
				toServer.Write(command, 0, command.Length);
				toServer.Flush();

				while (true)
				{
					ReadChunk(out char channel, out byte[] data);
					switch (channel)
					{
						case 'o':
							output.Write(data, 0, data.Length);
							break;
						case 'e':
							error.Write(data, 0, data.Length);
							break;
						case 'r':
							int result = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
							return new CommandResult(Encoding.UTF8.GetString(output.ToArray()),
								Encoding.UTF8.GetString(error.ToArray()), result);
						case 'I':
						case 'L':
							// Nothing is ever typed in: answer an input request with no data.
							toServer.Write(BigEndian(0), 0, 4);
							toServer.Flush();
							break;
						default:
							// Upper-case channels must be handled; others may be ignored.
							if (char.IsUpper(channel))
								throw new ServerException("Unexpected channel from the Mercurial command server: " + channel);
							break;
					}
				}
			}
			catch (IOException e)
			{
				throw new ServerException("The Mercurial command server stopped: " + e.Message);
			}
		}

		/// <summary>
		/// Stops the server.
		/// </summary>
		public void Dispose()
		{
			if (server == null)
				return;
			try
			{
				toServer.Close();
				if (!server.WaitForExit(5000))
					server.Kill();
			}
			catch (Exception e)
			{
				Trace.TraceWarning("Stopping the Mercurial command server: " + e.Message);
			}
			server.Dispose();
			server = null;
		}

		private void ReadChunk(out char channel, out byte[] data)
		{
			byte[] header = ReadExactly(5);
			channel = (char)header[0];
			int length = (header[1] << 24) | (header[2] << 16) | (header[3] << 8) | header[4];
			// Input channels give the size asked for, with no data following.
			data = channel == 'I' || channel == 'L' ? new byte[0] : ReadExactly(length);
		}

		private byte[] ReadExactly(int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = fromServer.Read(buffer, read, count - read);
				if (n == 0)
					throw new ServerException("The Mercurial command server closed its output.");
				read += n;
			}
			return buffer;
		}

		private static byte[] BigEndian(int value)
		{
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		/// <summary>
		/// Splits a command line as a process would receive it: white space separates arguments
		/// outside double quotes; a backslash escapes a quote.
		/// </summary>
		private static List<string> SplitArguments(string args)
		{
			List<string> argv = new List<string>();
			StringBuilder current = new StringBuilder();
			bool inQuotes = false, hasArg = false;
			for (int i = 0; i < args.Length; i++)
			{
				char c = args[i];
				if (c == '\\')
				{
					int backslashes = 0;
					while (i < args.Length && args[i] == '\\')
					{
						backslashes++;
						i++;
					}
					if (i < args.Length && args[i] == '"')
					{
						current.Append('\\', backslashes / 2);
						if (backslashes % 2 == 1)
							current.Append('"');
						else
							inQuotes = !inQuotes;
					}
					else
					{
						current.Append('\\', backslashes);
						i--;
					}
					hasArg = true;
				}
				else if (c == '"')
				{
					inQuotes = !inQuotes;
					hasArg = true;
				}
				else if (char.IsWhiteSpace(c) && !inQuotes)
				{
					if (hasArg)
						argv.Add(current.ToString());
					current.Clear();
					hasArg = false;
				}
				else
				{
					current.Append(c);
					hasArg = true;
				}
			}
			if (hasArg)
				argv.Add(current.ToString());
			return argv;
		}
	}
}
