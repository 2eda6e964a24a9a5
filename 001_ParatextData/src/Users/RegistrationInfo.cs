using System;

namespace Paratext.Data.Users
{
	/// <summary>
	/// The registered user of this machine: the login name, with no e-mail address.
	/// </summary>
	public static class RegistrationInfo
	{
		private static readonly ParatextUser defaultUser = new ParatextUser(Environment.UserName, false);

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
