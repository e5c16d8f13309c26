/*
 * Obsolete bit flags that pick which script bundles a page includes; each value is a separate bit.
 */
namespace Privitix.Web
{
    using System;

    [Flags, Obsolete]
    public enum ScriptIncludes : long
    {
        /// <summary>
        /// None is 0x1, not zero, so it is a bit of its own and can be combined with other flags.
        /// </summary>
        None = 0x1,
        [Obsolete("Please use the Dojo2 that is based on new deps.ashx service")]
        Dojo = 0x2,
        [Obsolete("All GMap code now included directly in VT application (will be refactored to plain plugin")]
        GMap = 0x4,
        Core = 0x8,
        Dojo2 = 0x10,
        /// <summary>
        /// The BuddyTracker pages' scripts (012's master page).
        /// </summary>
        Buddytracker = 0x20
    }
}
