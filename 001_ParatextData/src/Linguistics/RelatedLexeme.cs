/*
 * Holds an immutable link to another lexeme: the lexeme itself, the type of relation and a text.
 * All three are set once in the constructor and exposed through read-only properties.
 */
namespace Paratext.Data.Linguistics
{
    #region Using directives
    using global::Paratext.LexicalContracts;
    using System;
    #endregion Using directives

    public class RelatedLexeme
    {
        private readonly Lexeme lexeme;
        private readonly RelatedLexemeType type;
        private readonly string text;

        /// <summary>
        /// No argument is checked, so any of the three may be stored as null.
        /// </summary>
        public RelatedLexeme(Lexeme lexeme, RelatedLexemeType type, string text)
        {
            this.lexeme = lexeme;
            this.type = type;
            this.text = text;
        }

        public Lexeme Lexeme
        {
            get { return lexeme; }
        }

        public RelatedLexemeType Type
        {
            get { return type; }
        }

        public string Text
        {
            get { return text; }
        }
    }
}
