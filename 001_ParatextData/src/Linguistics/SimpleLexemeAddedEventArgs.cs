/*
 * Carries the lexeme reported by a lexeme-added event, adding the LexemeAddedEventArgs contract to
 * EventArgs with a read-only Lexeme set at construction.
 */
namespace Paratext.Data.Linguistics
{
    #region Using directives
    using global::Paratext.LexicalContracts;
    using System;
    #endregion Using directives

    class SimpleLexemeAddedEventArgs : EventArgs, LexemeAddedEventArgs
    {
        private readonly Lexeme lexeme;

        public SimpleLexemeAddedEventArgs(Lexeme lexeme)
        {
            this.lexeme = lexeme;
        }

        public Lexeme Lexeme
        {
            get
            {
                return this.lexeme;
            }
        }
    }
}
