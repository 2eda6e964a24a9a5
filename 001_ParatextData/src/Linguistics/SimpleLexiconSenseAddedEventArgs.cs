/*
 * Event data for a sense added to a lexeme, implementing LexiconSenseAddedEventArgs. The lexeme
 * and the new sense are stored unchecked at construction and exposed as read-only properties.
 */
namespace Paratext.Data.Linguistics
{
    #region Using directives
    using global::Paratext.LexicalContracts;
    using System;
    #endregion Using directives

    class SimpleLexiconSenseAddedEventArgs : EventArgs, LexiconSenseAddedEventArgs
    {
        private readonly Lexeme lexeme;
        private readonly LexiconSense sense;

        public SimpleLexiconSenseAddedEventArgs(Lexeme lexeme, LexiconSense sense)
        {
            this.lexeme = lexeme;
            this.sense = sense;
        }

        public Lexeme Lexeme
        {
            get { return this.lexeme; }
        }

        public LexiconSense Sense
        {
            get { return this.sense; }
        }
    }
}
