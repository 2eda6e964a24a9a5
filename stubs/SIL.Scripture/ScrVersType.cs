// Stand-in for the SIL.Scripture library (ScrVersType), written from what the callers in 001/002 use.
namespace SIL.Scripture
{
	/// <summary>
	/// The standard versifications. The values are the numbers project settings store.
	/// </summary>
	public enum ScrVersType
	{
		/// <summary>No standard versification (for example a customized one).</summary>
		Unknown = 0,
		/// <summary>Hebrew Old Testament and Greek New Testament numbering.</summary>
		Original = 1,
		/// <summary>Septuagint numbering.</summary>
		Septuagint = 2,
		/// <summary>Vulgate numbering.</summary>
		Vulgate = 3,
		/// <summary>English Bible numbering.</summary>
		English = 4,
		/// <summary>Russian Protestant Bible numbering.</summary>
		RussianProtestant = 5,
		/// <summary>Russian Orthodox Bible numbering.</summary>
		RussianOrthodox = 6
	}
}
