using System;

namespace Paratext.Data.Repository.CommandClient
{
	/// <summary>
	/// The Mercurial command server could not be started or stopped answering.
	/// </summary>
	public class ServerException : Exception
	{
		/// <summary>
		/// Creates the exception with its message.
		/// </summary>
		public ServerException(string message)
			: base(message)
		{
		}
	}
}
