using System.Collections.Generic;

namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// The word forms of one stem, grouped by their inflections. As an item it stands for any of
	/// its forms; groups of the same stem are equal.
	/// </summary>
	public class MorphGroup : Item
	{
		/// <summary>
		/// Creates the group of a root with no inflections yet.
		/// </summary>
		public MorphGroup(StemRoot root)
		{
			Root = root;
		}

		/// <summary>
		/// The root (stem) the forms share.
		/// </summary>
		public StemRoot Root { get; }

		/// <summary>
		/// The inflections with their forms.
		/// </summary>
		public List<MorphGroupInfl> MorphGroupInfls { get; } = new List<MorphGroupInfl>();

		/// <summary>
		/// The stem.
		/// </summary>
		public override string ToString()
		{
			return Root.Stem;
		}

		/// <summary>
		/// Equal to a group of the same stem.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is MorphGroup other && other.Root.Stem == Root.Stem;
		}

		/// <summary>
		/// Hash of the stem.
		/// </summary>
		public override int GetHashCode()
		{
			return Root.Stem.GetHashCode();
		}
	}
}
