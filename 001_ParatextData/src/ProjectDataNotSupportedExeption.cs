using JetBrains.Annotations;
using System;

namespace Paratext.Data
{
    /// <summary>
    /// Used when Paratext data files include features not supported in the current version
    /// of the Paratext.Data library.
    /// </summary>
    [Serializable]
    [PublicAPI]
    public class ProjectDataNotSupportedExeption : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ProjectDataNotSupportedExeption(string message)
            : base(message) { }
    }
}
