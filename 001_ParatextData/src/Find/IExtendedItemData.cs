namespace Paratext.Data.Find
{
	/// <summary>
	/// Data of a verse list item that can be extended.
	/// </summary>
	public interface IExtendedItemData
	{
	}
}
