using System;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// While it lives, Mercurial commands of this thread go to a running command server instead of
	/// each starting a process; disposing it restores the mode that was in use before.
	/// </summary>
	public sealed class EnableHgPipeMode : IDisposable
	{
		private readonly bool wasEnabled;

		/// <summary>
		/// Turns pipe mode on for this thread.
		/// </summary>
		public EnableHgPipeMode()
		{
			wasEnabled = Hg.InvokeHgViaPipe;
			Hg.InvokeHgViaPipe = true;
		}

		/// <summary>
		/// Puts back the mode that was in use before.
		/// </summary>
		public void Dispose()
		{
			Hg.InvokeHgViaPipe = wasEnabled;
		}
	}
}
