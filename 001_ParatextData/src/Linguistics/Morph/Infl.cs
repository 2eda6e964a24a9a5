namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// An inflection: an affix added to a stem.
	/// </summary>
	public abstract class Infl
	{
	}
}
