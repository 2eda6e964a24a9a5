/*
 * Defines the exception raised on an attempt to write to a read-only resource file or directory,
 * with a localized message naming it.
 */
using System;
using SIL.Reporting;

namespace Paratext.Data.ProjectFileAccess
{
    [Serializable]
    public sealed class AttemptedResourceWritingException : InvalidOperationException
    {
        /// <summary>
        /// Formats the localized message for the given key, putting fileName into its {0}
        /// placeholder.
        /// </summary>
        public AttemptedResourceWritingException(string fileName) :
            base(string.Format(NetLoc.Localizer.Str("ResourceProjectFileManager_3", "Attempt to write to resource file or directory: {0}."), fileName))
        {
        }
    }
}
