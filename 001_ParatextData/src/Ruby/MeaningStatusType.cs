using PtxUtils;

namespace Paratext.Data.Ruby
{
	/// <summary>
	/// Status to speceifying the necessity of a ruby on a word
	/// </summary>
	public sealed class MeaningStatusType: EnumType
	{
		/// <summary>
		/// Gloss necessity is not specified
		/// </summary>
		public static readonly Enum<MeaningStatusType> None = new Enum<MeaningStatusType>(null);

		/// <summary>
		/// Ruby must be always shown with the word
		/// </summary>
		public static readonly Enum<MeaningStatusType> AlwaysGloss = new Enum<MeaningStatusType>("AlwaysGloss");

		/// <summary>
		/// Ruby must be always hidden
		/// </summary>
		public static readonly Enum<MeaningStatusType> NeverGloss = new Enum<MeaningStatusType>("NeverGloss");
	}
}
