using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// Names of USFM attributes that the code refers to by name; any other name is made with
	/// <c>new Enum&lt;AttributeName&gt;(name)</c>.
	/// </summary>
	public sealed class AttributeName : EnumType
	{
		/// <summary>The target of a link (link-href).</summary>
		public static readonly Enum<AttributeName> LinkReference = new Enum<AttributeName>("link-href");
		/// <summary>A figure's description (alt).</summary>
		public static readonly Enum<AttributeName> AlternateDescription = new Enum<AttributeName>("alt");
		/// <summary>A figure's file (src).</summary>
		public static readonly Enum<AttributeName> Source = new Enum<AttributeName>("src");
		/// <summary>A figure's size (size).</summary>
		public static readonly Enum<AttributeName> Size = new Enum<AttributeName>("size");
		/// <summary>A figure's location (loc).</summary>
		public static readonly Enum<AttributeName> Location = new Enum<AttributeName>("loc");
		/// <summary>A figure's copyright (copy).</summary>
		public static readonly Enum<AttributeName> Copyright = new Enum<AttributeName>("copy");
		/// <summary>A figure's reference (ref).</summary>
		public static readonly Enum<AttributeName> Reference = new Enum<AttributeName>("ref");
		/// <summary>The gloss of a ruby base (gloss).</summary>
		public static readonly Enum<AttributeName> Gloss = new Enum<AttributeName>("gloss");
	}
}
