// Stand-in for the SIL.PlatformUtilities library (not available here): only the members this project calls, written from its callers.
// Callers import the namespace but use nothing from it, so it holds only this internal anchor,
// which makes the namespace exist for their using lines.

namespace SIL.PlatformUtilities
{
	internal static class NamespaceAnchor
	{
	}
}
