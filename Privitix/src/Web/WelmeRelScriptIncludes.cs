/*
 * Obsolete long-based flag set. Each member is a distinct power of two from 1 to 32, so members
 * combine with bitwise OR without overlapping.
 */
using System;

namespace Privitix.Web
{
    /// <summary>
    /// Depracted.
    /// </summary>
    [Obsolete("deprecated")]
    [Flags]
    public enum WelmeRelScriptIncludes : long
    {
        None = 1L,

        Goog = 2L,

        WelmeRel_VehicleTracker = 4L,

        WelmeRel_Settings = 8L,

        WelmeRel_Server = 16L,
        WelmeRel_BuddyTracker = 32L
    }
}
