namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// How <see cref="FastXmlMerger"/> matches the child elements below an element path.
	/// </summary>
	public enum FastXmlKeyType
	{
		/// <summary>The element is not merged: when both sides changed it, mine is kept.</summary>
		NoMerge,
		/// <summary>Children are matched by element name, in order.</summary>
		List,
		/// <summary>Children are matched by the bytes of their child element of the key name.</summary>
		Element,
		/// <summary>Children are matched by the value of their attribute of the key name.</summary>
		Attribute
	}
}
