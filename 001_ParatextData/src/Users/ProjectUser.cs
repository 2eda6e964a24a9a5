using System;
using Paratext.Data.Languages;

namespace Paratext.Data.Users
{
	/// <summary>
	/// A class that can be used to encapsulate information about a user.
	/// </summary>
	public sealed class ProjectUser : IUser
	{
		/// <summary>User's name</summary>
		public readonly string UserName;

		/// <summary>User's role</summary>
		public readonly UserRoles Role;

		/// <summary>Whether is guest</summary>
		public readonly bool UnregisteredUser;

		/// <summary>Guest number if the user is a guest</summary>
		public readonly int? GuestUserNum;

		/// <summary>first user registered with a project</summary>
		readonly bool firstUser; // precedence given to first user if both users have no role

		/// <summary>User's name</summary>
		public string Name => UserName;

		/// <summary>
		/// Creates a ProjectUser
		/// </summary>
		public ProjectUser(string userName,
			UserRoles role,
			bool unregisteredUser,
			bool firstUser,
			int? guestUserNum = null)
		{
			UserName = userName;
			Role = role;
			UnregisteredUser = unregisteredUser;
			GuestUserNum = guestUserNum;
			this.firstUser = firstUser;
		}

		/// <summary>
		/// True when the user's role always makes books read-only.
		/// </summary>
		public bool BooksAlwaysReadOnly => PermissionManager.RoleAlwaysReadonly(Role);

		/// <summary>
		/// Compare users to determine which user has priority or precedence
		/// </summary>
		/// <param name="a">User a</param>
		/// <param name="b">User b</param>
		/// <returns>UserPriority > 0 means a has higher priority.
		/// UserPriority == 0 means the users are the same priority.
		/// UserPriority < 0 means b has higher priority.</returns>
		public static int ComparePrecedence(ProjectUser a, ProjectUser b)
		{
			// With two role-less users, the first registered user wins. Otherwise the result is 0.
			if (a.Role == UserRoles.None && b.Role == UserRoles.None)
			{
				if (a.firstUser && !b.firstUser)
					return 1;
				if (!a.firstUser && b.firstUser)
					return -1;
				return 0;
			}
			// Negating CompareTo means a lower UserRoles value ranks higher. firstUser only
			// decides the result when both roles are None.
			return -a.Role.CompareTo(b.Role);
		}

		/// <summary>
		/// Determine if the passed object is equal to this one
		/// </summary>
		/// <param name="obj">Object to compare</param>
		public override bool Equals(Object obj)
		{
			// To pass as equal, must be a non-null ProjectUser with matching usernames
			ProjectUser userToTest = obj as ProjectUser;
			// Equality uses only UserName, so users with different roles, guest status or guest
			// numbers compare equal. Two null names are also equal.
			return userToTest != null && UserName == userToTest.UserName;
		}

		/// <summary>
		/// Get the hashcode for our object
		/// </summary>
		public override int GetHashCode()
		{
			// A null name hashes to 0, which keeps this consistent with Equals on UserName alone.
			return UserName == null ? 0 : UserName.GetHashCode();
		}

		/// <summary>
		/// Get a string that represents the current user
		/// </summary>
		public override string ToString()
		{
			return UserName;
		}
	}
}
