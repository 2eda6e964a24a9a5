/*
 * Treats two lexemes as equal whenever their Id values are equal, and hashes on Id alone, so sets
 * and dictionaries group lexemes by Id.
 */
namespace Paratext.Data.Linguistics
{
    #region Using directives
    using global::Paratext.LexicalContracts;
    using System.Collections.Generic;
    #endregion Using directives

    class LexemeIdComparer : IEqualityComparer<Lexeme>
    {
        public bool Equals(Lexeme x, Lexeme y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(Lexeme obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
