namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// One occurrence of a catalog entry in a verse: where it is in the verse text.
	/// </summary>
	public class Instance
	{
		/// <summary>
		/// Creates the occurrence of an entry at a range of the verse text.
		/// </summary>
		public Instance(Entry entry, int index, int length)
		{
			Entry = entry;
			Index = index;
			Length = length;
		}

		/// <summary>
		/// The entry occurring.
		/// </summary>
		public Entry Entry { get; }

		/// <summary>
		/// Start of the occurrence in the verse text.
		/// </summary>
		public int Index { get; }

		/// <summary>
		/// Length of the occurrence in the verse text.
		/// </summary>
		public int Length { get; }
	}
}
