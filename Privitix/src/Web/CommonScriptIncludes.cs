/*
 * Obsolete flag set for common script includes: None 1, Goog 2.
 */
using System;

namespace Privitix.Web
{
    /// <summary>
    /// Deprecated
    /// </summary>
    [Obsolete("Deprecated. goog base is always included now")]
    [Flags]
    public enum CommonScriptIncludes : long
    {
        None = 1,
        Goog = 2
    }
}
