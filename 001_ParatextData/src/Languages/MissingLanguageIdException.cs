/*
 * Declares an exception type that takes no message or inner exception.
 */
using System;

namespace Paratext.Data.Languages
{
    [Serializable]
    public class MissingLanguageIdException : Exception
    {
        /// <summary>
        /// Being the only constructor, it leaves Exception's default message in place.
        /// </summary>
        public MissingLanguageIdException() { }
    }
}
