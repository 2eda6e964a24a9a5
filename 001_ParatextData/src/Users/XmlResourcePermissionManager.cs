namespace Paratext.Data.Users
{
	/// <summary>
	/// The permissions of an XML resource, the same as those of any resource.
	/// </summary>
	public sealed class XmlResourcePermissionManager : ResourcePermissionManager
	{
		/// <summary>
		/// Creates the permissions of the XML resource <paramref name="scrText"/>.
		/// </summary>
		public XmlResourcePermissionManager(ScrText scrText) : base(scrText)
		{
		}
	}
}
