using System;
using System.Diagnostics.CodeAnalysis;
using Paratext.Data.Users;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>A implementation of IUserInfo.</summary>
	internal class UserInfo : IUserInfo
	{
		/// <summary>Initializes a new instance of the <see cref="UserInfo" /> class.</summary>
		public UserInfo(IUser user) : this(user.Name)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="UserInfo" /> class.</summary>
		public UserInfo(string username)
		{
			Name = username;
		}

		/// <summary>Gets the name of the user (if applicable).</summary>
		public string Name { get; }

		/// <summary>Determines whether the specified user name is equal to the name of this instance.</summary>
		/// <param name="other">The user name to compare with this instance.</param>
		/// <returns>True if the names match</returns>
		public bool Equals(string other) => other != null && Name.Equals(other);

		/// <summary>Returns the user name as a string.</summary>
		[ExcludeFromCodeCoverage]
		public override string ToString() => Name;
	}
}
