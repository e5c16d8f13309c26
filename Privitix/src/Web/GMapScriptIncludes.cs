/*
 * Obsolete flags for the GMap include: None 1, GMap 2.
 */
using System;

namespace Privitix.Web
{
    [Obsolete("GMap include is handled in the ScriptIncludes enum")]
    [Flags]
    public enum GMapScriptIncludes : long
    {
        None = 1,
        GMap = 2
    }
}
