/*
 * Reads and writes a project's users, roles and edit grants as XML through the project's file
 * manager. The constructor parses each User element into the users list and replays its Grant
 * elements through SetPermission. Save rebuilds the whole document from users and grants and
 * writes it back.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Paratext.Data.Users
{
	/// <summary>
	/// The permissions of a user project, kept in its ProjectUserAccess.xml:
	/// <c>&lt;ProjectUserAccess&gt;&lt;User UserName=".." FirstUser=".."&gt;&lt;Role&gt;..&lt;/Role&gt;
	/// &lt;Grant Set="Manual" Book="40" Chapter="3"/&gt;..&lt;/User&gt;..&lt;/ProjectUserAccess&gt;</c>.
	/// </summary>
	public class ProjectPermissionManager : PermissionManager
	{
		private const string fileName = "ProjectUserAccess.xml";

		/// <summary>
		/// Reads the permissions of <paramref name="scrText"/>.
		/// </summary>
		public ProjectPermissionManager(ScrText scrText) : base(scrText)
		{
			// Without the file, no users or grants are read here.
			if (!scrText.FileManager.Exists(fileName))
				return;
			XElement root = XElement.Parse(scrText.FileManager.ReadAllText(fileName));
			foreach (XElement user in root.Elements("User"))
			{
				string name = (string)user.Attribute("UserName");
				// A missing Role reads as None, and missing flags read as false. A role name not
				// in UserRoles makes Enum.Parse throw.
				users.Add(new ProjectUser(name,
					Enum.Parse<UserRoles>((string)user.Element("Role") ?? nameof(UserRoles.None)),
					(bool?)user.Attribute("UnregisteredUser") ?? false,
					(bool?)user.Attribute("FirstUser") ?? false));
				foreach (XElement grant in user.Elements("Grant"))
				{
					// A Grant without Chapter gives chapter 0. A missing Book or Set attribute
					// throws.
					SetPermission(name, (int)grant.Attribute("Book"), (int?)grant.Attribute("Chapter") ?? 0, null,
						Enum.Parse<PermissionSet>((string)grant.Attribute("Set")), true);
				}
			}
		}

		/// <summary>
		/// Writes the users, roles and edit rights to the project.
		/// </summary>
		public void Save()
		{
			// FirstUser is written true only for users[0]. Grants are sorted by set, book and
			// chapter. A user with no grants gets a null child, which XElement skips.
			var root = new XElement("ProjectUserAccess",
				users.Select(u => new XElement("User",
					new XAttribute("UserName", u.UserName),
					new XAttribute("FirstUser", u == users[0]),
					new XAttribute("UnregisteredUser", u.UnregisteredUser),
					new XElement("Role", u.Role.ToString()),
					grants.TryGetValue(u.UserName, out var userGrants)
						? userGrants.OrderBy(g => g.set).ThenBy(g => g.book).ThenBy(g => g.chapter)
							.Select(g => new XElement("Grant", new XAttribute("Set", g.set),
								new XAttribute("Book", g.book), new XAttribute("Chapter", g.chapter)))
						: null)));
			scrText.FileManager.WriteAllText(fileName, root.ToString());
		}
	}
}
