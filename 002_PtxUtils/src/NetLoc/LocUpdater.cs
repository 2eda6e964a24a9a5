/*
 * Interface whose Update takes a Localizer and returns a bool, alongside a LocKey.
 */
namespace NetLoc
{
	public interface LocUpdater
	{
		bool Update(Localizer localizer);
		LocKey LocKey { get;}
	}
}
