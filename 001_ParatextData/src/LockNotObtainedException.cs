using System;

namespace Paratext.Data
{
	#region LockNotObtainedException

	/// <summary>
	/// Exception thrown when an attempt is made to attempt to save a text, for which the current
	/// user doesn't have a write lock.
	/// </summary>
	#if !__MonoCS__
	[Serializable]
	#endif
	public class LockNotObtainedException : Exception
	{
		public string ScrTextName { get; private set; }

		public LockNotObtainedException(string scrTextName)
		{
			ScrTextName = scrTextName;
		}
	}

	#endregion
}
