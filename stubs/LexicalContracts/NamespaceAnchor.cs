// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.
// Callers import Paratext.LexicalContractsV2 but use nothing from it (the V2 types they use are in
// Paratext.LexicalContracts), so it holds only this internal anchor, which makes the namespace exist for their using lines.

namespace Paratext.LexicalContractsV2
{
	internal static class NamespaceAnchor
	{
	}
}
