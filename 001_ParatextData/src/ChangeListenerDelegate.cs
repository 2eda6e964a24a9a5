namespace Paratext.Data
{
	/// <summary>
	/// Called when data in <paramref name="changeScope"/> changed under <paramref name="changeLock"/>.
	/// </summary>
	public delegate void ChangeListenerDelegate(WriteLock changeLock, WriteScope changeScope);
}
