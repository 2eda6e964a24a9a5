using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// Runs one Mercurial command as a process of the hg executable and keeps what it printed.
	/// </summary>
	public class HgExeRunner : IDisposable
	{
		private readonly string installPath;
		private readonly string repository;
		private Process process;

		/// <summary>
		/// Prepares to run the hg executable at <paramref name="installPath"/> on
		/// <paramref name="repository"/> (the merge tool's path is given to hg in the arguments).
		/// </summary>
		public HgExeRunner(string installPath, string repository, string mergePath)
		{
			this.installPath = installPath;
			this.repository = repository;
		}

		/// <summary>
		/// The exit code of the last command run.
		/// </summary>
		public int ExitCode { get; private set; }

		/// <summary>
		/// What the last command printed on its standard output, without leading or trailing white space.
		/// </summary>
		public string StandardOutput => StandardOutputNoTrim.Trim();

		/// <summary>
		/// What the last command printed on its standard output, exactly.
		/// </summary>
		public string StandardOutputNoTrim { get; private set; } = "";

		/// <summary>
		/// What the last command printed on its standard error.
		/// </summary>
		public string StandardError { get; private set; } = "";

		/// <summary>
		/// Sets up the process: hg runs in the repository's folder (when it exists), in UTF-8 and
		/// without the user's own output settings.
		/// </summary>
		public void Initialize()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(installPath)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8,
				WorkingDirectory = Directory.Exists(repository) ? repository : Environment.CurrentDirectory
			};
			startInfo.Environment["HGPLAIN"] = "1";
			startInfo.Environment["HGENCODING"] = "utf-8";
			process = new Process { StartInfo = startInfo };
		}

		/// <summary>
		/// Runs hg with the given arguments (a command line quoted as hg's own) and waits for it to end.
		/// </summary>
		public void RunHg(string args)
		{
			process.StartInfo.Arguments = args;
			process.Start();
			// Both streams are read at once so that neither can fill up and stop hg.
			Task<string> output = process.StandardOutput.ReadToEndAsync();
			Task<string> error = process.StandardError.ReadToEndAsync();
			process.WaitForExit();
			StandardOutputNoTrim = output.Result;
			StandardError = error.Result;
			ExitCode = process.ExitCode;
		}

		/// <summary>
		/// Releases the process.
		/// </summary>
		public void Dispose()
		{
			process?.Dispose();
			process = null;
		}
	}
}
