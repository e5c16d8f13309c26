using System;

namespace Privitix.Validation
{
    /// <summary>
    /// Validation error severity
    /// </summary>
    [Serializable()]
    public enum Severity : int
    {

        /// <summary>
        /// Warn
        /// </summary>
        Warn    = 0,

        /// <summary>
        /// Error
        /// </summary>
        Error   = 1

    }

}
