/*
 * Obsolete flags for third-party script libraries; None is bit 0x1 rather than zero.
 */
namespace Privitix.Web
{
    using System;

    [Flags, Obsolete("Dojo include is handled in the ScriptIncludes enum")]
    public enum ThirdPartScriptIncludes : long
    {
        None = 0x1,
        MochiKit = 0x2,
        Dojo = 0x4,
    }
}
