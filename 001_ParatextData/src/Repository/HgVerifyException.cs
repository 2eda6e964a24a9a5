/*
 * Carries the name or path of a corrupt repository, as a string, alongside the message and the
 * wrapped ApplicationException passed to HgException.
 */
using System;
using NetLoc;

namespace Paratext.Data.Repository
{
    [Serializable]
    public class HgVerifyException : HgException
    {
        /// <summary>
        /// Set only by the constructor; being readonly, it cannot change afterwards.
        /// </summary>
        public readonly string CorruptedRepository;

        /// <summary>
        /// Creates a new HgVerifyException.
        /// </summary>
        public HgVerifyException(string message, string corruptRepository, ApplicationException innerException) :
            base(message, innerException)
        {
            CorruptedRepository = corruptRepository;
        }
    }
}
