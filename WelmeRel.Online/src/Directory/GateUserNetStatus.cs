/*
 * Bit flags for a gate user's network state; values combine bitwise.
 */
using System;

namespace WelmeRel.Online.Directory
{
    [Flags]
    public enum GateUserNetStatus
    {
        Sending = 1,
        Connected = 2,
        Offline = 4,
        NeverBeenConnected = 8
    }
}
