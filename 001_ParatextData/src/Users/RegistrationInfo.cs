using System;

namespace Paratext.Data.Users
{
	/// <summary>
	/// The registered user of this machine: the name in the environment variable
	/// PARATEXT_USER, or else the login name.
	/// </summary>
	public static class RegistrationInfo
	{
		private static readonly ParatextUser defaultUser = new ParatextUser(
			Environment.GetEnvironmentVariable("PARATEXT_USER") is string name && name != "" ? name : Environment.UserName,
			false)
		{
			EmailAddress = Environment.GetEnvironmentVariable("PARATEXT_EMAIL") ?? ""
		};

		/// <summary>
		/// The user projects are opened for when no other user is given.
		/// </summary>
		public static ParatextUser DefaultUser => defaultUser;

		/// <summary>
		/// The registered user's e-mail address.
		/// </summary>
		public static string EmailAddress => defaultUser.EmailAddress;
	}
}
