namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// An occurrence made from an occurrence of another catalog (such as the group of word forms a
	/// word belongs to, made from the word); it covers the same text.
	/// </summary>
	public class DerivedInstance : Instance
	{
		/// <summary>
		/// Creates the occurrence of an entry derived from an origin occurrence.
		/// </summary>
		public DerivedInstance(Entry entry, Instance originInstance)
			: base(entry, originInstance.Index, originInstance.Length)
		{
			OriginInstance = originInstance;
		}

		/// <summary>
		/// The occurrence this one was made from.
		/// </summary>
		public Instance OriginInstance { get; }
	}
}
