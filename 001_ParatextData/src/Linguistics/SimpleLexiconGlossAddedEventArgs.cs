/*
 * Event data for a gloss added to a lexicon sense. It holds the lexeme, the sense and the gloss
 * text, set once in the constructor and exposed read-only for LexiconGlossAddedEventArgs. The
 * arguments are stored as given, without null checks.
 */
namespace Paratext.Data.Linguistics
{
    #region Using directives
    using global::Paratext.LexicalContracts;
    using System;
    #endregion Using directives

    class SimpleLexiconGlossAddedEventArgs : EventArgs, LexiconGlossAddedEventArgs
    {
        private readonly Lexeme lexeme;
        private readonly LexiconSense sense;
        private readonly LanguageText gloss;

        public SimpleLexiconGlossAddedEventArgs(Lexeme lexeme, LexiconSense sense, LanguageText gloss)
        {
            this.lexeme = lexeme;
            this.sense = sense;
            this.gloss = gloss;
        }

        public Lexeme Lexeme
        {
            get
            {
                return this.lexeme;
            }
        }

        public LexiconSense Sense
        {
            get
            {
                return this.sense;
            }
        }

        public LanguageText Gloss
        {
            get
            {
                return this.gloss;
            }
        }
    }
}
