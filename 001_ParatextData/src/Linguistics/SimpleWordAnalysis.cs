/*
 * Immutable analysis of one word as an ordered sequence of lexemes, which can be indexed, counted
 * and enumerated. The constructor rejects a word whose normalization is inconsistent. Equality and
 * hashing depend only on the lexeme sequence and not on the word text.
 */
namespace Paratext.Data.Linguistics
{
    #region Using directives
    using global::Paratext.LexicalContracts;
    using PtxUtils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    #endregion Using directives

    public sealed class SimpleWordAnalysis : WordAnalysis, IEnumerable<Lexeme>
    {
        private readonly string word;
        private readonly Lexeme[] lexemes;

        public SimpleWordAnalysis(string word, IEnumerable<Lexeme> lexemes)
        {
            if (!StringUtils.HasConsistentNormalization(word))
                throw new ArgumentException("The word is not normalized.", "word");

            this.word = word;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // reach this analysis.
            this.lexemes = lexemes.ToArray();
        }

        public string Word
        {
            get { return word; }
        }

        public Lexeme this[int index]
        {
            get { return lexemes[index]; }
        }

        public int Length
        {
            get { return lexemes.Length; }
        }

        /// <summary>
        /// Compares lexemes pairwise in order, so the same lexemes in another order are unequal;
        /// Word is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            SimpleWordAnalysis that = obj as SimpleWordAnalysis;
            if (that == null || this.lexemes.Length != that.lexemes.Length)
                return false;

            for (int i = 0; i < lexemes.Length; i++)
                if (!lexemes[i].Equals(that.lexemes[i]))
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Order-sensitive hash: starting from 23, each step multiplies by 31 and adds the next
            // lexeme's hash. Example: hashes 1 and 2 give (23*31+1)*31+2 = 22136.
            return lexemes.Aggregate(23, (code, lexeme) => code * 31 + lexeme.GetHashCode());
        }

        public IEnumerator<Lexeme> GetEnumerator()
        {
            return ((IEnumerable<Lexeme>)lexemes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
