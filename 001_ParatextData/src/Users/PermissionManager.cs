using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.Users
{
	/// <summary>
	/// The users of a project with their roles, and which books and chapters each may edit.
	/// A project without users is not shared: its user may do everything.
	/// </summary>
	public abstract class PermissionManager
	{
		/// <summary>The project whose permissions these are.</summary>
		protected readonly ScrText scrText;
		/// <summary>The users in the order they were added.</summary>
		protected readonly List<ProjectUser> users = new List<ProjectUser>();
		/// <summary>Per user: granted (set, book, chapter) entries; chapter 0 is the whole book, book 0 all books.</summary>
		protected readonly Dictionary<string, HashSet<(PermissionSet set, int book, int chapter)>> grants =
			new Dictionary<string, HashSet<(PermissionSet, int, int)>>();

		/// <summary>
		/// Creates the manager of <paramref name="scrText"/>'s permissions.
		/// </summary>
		protected PermissionManager(ScrText scrText)
		{
			this.scrText = scrText;
		}

		/// <summary>
		/// True when a role that never edits the text.
		/// </summary>
		public static bool RoleAlwaysReadonly(UserRoles role)
		{
			return role == UserRoles.Observer || role == UserRoles.Consultant || role == UserRoles.None;
		}

		/// <summary>
		/// The project's users.
		/// </summary>
		public IEnumerable<ProjectUser> Users => users;

		/// <summary>
		/// True when the project has users (it is shared).
		/// </summary>
		public bool HasPermissionsDefined => users.Count > 0;

		/// <summary>
		/// The user of that name (null: the project's current user), or null when not a user
		/// of the project.
		/// </summary>
		public ProjectUser GetUser(string userName)
		{
			userName = userName ?? scrText.User.Name;
			return users.FirstOrDefault(u => u.UserName == userName);
		}

		/// <summary>
		/// The role of that user (null: the current user); Administrator on a project without
		/// users, None for someone not on the project.
		/// </summary>
		public UserRoles GetRole(string userName)
		{
			if (!HasPermissionsDefined)
				return UserRoles.Administrator;
			return GetUser(userName)?.Role ?? UserRoles.None;
		}

		/// <summary>
		/// True when the current user has a role other than observer (or none).
		/// </summary>
		public bool HaveRoleNotObserver
		{
			get
			{
				UserRoles role = GetRole(null);
				return role != UserRoles.Observer && role != UserRoles.None;
			}
		}

		/// <summary>
		/// True when the current user is an administrator.
		/// </summary>
		public bool AmAdministrator => GetRole(null) == UserRoles.Administrator;

		/// <summary>
		/// True when the current user is an administrator or team member.
		/// </summary>
		public bool AmAdministratorOrTeamMember => GetRole(null) <= UserRoles.TeamMember;

		/// <summary>
		/// True when the user (null: current) may edit the chapter (0: whole book; book 0: all
		/// books) under the given set of rights.
		/// </summary>
		public bool CanEdit(int bookNum, int chapterNum, string userName, PermissionSet set)
		{
			UserRoles role = GetRole(userName);
			if (role == UserRoles.Administrator)
				return true;
			if (RoleAlwaysReadonly(role))
				return false;
			var granted = Granted(userName, set).ToList();
			if (granted.Any(g => g.book == 0))
				return true;
			if (bookNum == 0)
				return false;
			return granted.Any(g => g.book == bookNum && (g.chapter == 0 || g.chapter == chapterNum));
		}

		/// <summary>
		/// The books of which the user (null: current) may edit all or some chapters.
		/// </summary>
		public IEnumerable<int> GetEditableBooks(PermissionSet set, string userName)
		{
			if (CanEdit(0, 0, userName, set))
				return Canon.AllBookNumbers;
			if (RoleAlwaysReadonly(GetRole(userName)))
				return Enumerable.Empty<int>();
			return Granted(userName, set).Select(g => g.book).Distinct().OrderBy(b => b);
		}

		/// <summary>
		/// The number of chapters of the book the user (null: current) may edit; -1 when the
		/// whole book.
		/// </summary>
		public int GetEditableChapterCount(int bookNum, PermissionSet set, string userName)
		{
			if (CanEdit(bookNum, 0, userName, set))
				return -1;
			return GetChapters(bookNum, userName, set).Count();
		}

		/// <summary>
		/// The chapters of the book the user (null: current) may edit, all of the book's
		/// chapters in <paramref name="versification"/> when the whole book.
		/// </summary>
		public IEnumerable<int> GetEditableChapters(int bookNum, ScrVers versification, string userName, PermissionSet set)
		{
			if (CanEdit(bookNum, 0, userName, set))
				return Enumerable.Range(1, versification.GetLastChapter(bookNum));
			return GetChapters(bookNum, userName, set);
		}

		/// <summary>
		/// Grants (or takes back) the right to edit the chapter (0: the whole book) in the
		/// given set. Call Save on a <see cref="ProjectPermissionManager"/> to keep it.
		/// </summary>
		public void SetPermission(string userName, int bookNum, int chapterNum, ScrVers versification,
			PermissionSet set, bool grant)
		{
			if (!grants.TryGetValue(userName, out var userGrants))
				grants[userName] = userGrants = new HashSet<(PermissionSet, int, int)>();
			if (grant)
				userGrants.Add((set, bookNum, chapterNum));
			else if (!userGrants.Remove((set, bookNum, chapterNum)) && chapterNum != 0 &&
				userGrants.Remove((set, bookNum, 0)))
			{
				// Taking one chapter out of a whole-book right leaves the book's other chapters.
				for (int chap = 1; chap <= versification.GetLastChapter(bookNum); chap++)
					if (chap != chapterNum)
						userGrants.Add((set, bookNum, chap));
			}
		}

		/// <summary>
		/// Adds a user with the given role.
		/// </summary>
		public void CreateUser(string userName, UserRoles role)
		{
			users.RemoveAll(u => u.UserName == userName);
			users.Add(new ProjectUser(userName, role, false, users.Count == 0));
		}

		/// <summary>
		/// Makes the project's current user its first user, as administrator.
		/// </summary>
		public void CreateFirstAdminUser()
		{
			CreateUser(scrText.User.Name, UserRoles.Administrator);
		}

		/// <summary>
		/// Gives a user of the project another role.
		/// </summary>
		public void ChangeUserRole(string userName, UserRoles role)
		{
			int index = users.FindIndex(u => u.UserName == userName);
			if (index < 0)
				throw new KeyNotFoundException("Not a user of the project: " + userName);
			ProjectUser old = users[index];
			users[index] = new ProjectUser(userName, role, old.UnregisteredUser, index == 0, old.GuestUserNum);
		}

		private IEnumerable<(PermissionSet set, int book, int chapter)> Granted(string userName, PermissionSet set)
		{
			userName = userName ?? scrText.User.Name;
			if (!grants.TryGetValue(userName, out var userGrants))
				return Enumerable.Empty<(PermissionSet, int, int)>();
			return userGrants.Where(g => set == PermissionSet.Merged || g.set == set);
		}

		private IEnumerable<int> GetChapters(int bookNum, string userName, PermissionSet set)
		{
			if (RoleAlwaysReadonly(GetRole(userName)))
				return Enumerable.Empty<int>();
			return Granted(userName, set).Where(g => g.book == bookNum && g.chapter > 0)
				.Select(g => g.chapter).Distinct().OrderBy(c => c);
		}

		/// <summary>
		/// True when the current user may edit the project's data of the given type: every role
		/// that is not always read-only.
		/// </summary>
		public bool CanEdit(PermissionType type)
		{
			return CanEdit(type, null);
		}

		/// <summary>
		/// True when the given user may edit the project's data of the given type: every role that
		/// is not always read-only.
		/// </summary>
		public bool CanEdit(PermissionType type, string userName)
		{
			return !RoleAlwaysReadonly(GetRole(userName));
		}
	}
}
