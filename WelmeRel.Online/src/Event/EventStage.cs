/*
 * Flag values for event stages; Pending is 0 and so has no bit of its own.
 */
using System;

namespace WelmeRel.Online.Event
{
    [Flags]
    public enum EventStage
    {
        Pending = 0,
        Finished = 1,
        New = 2,
        Filtered = 4,
        Unknown = 8
    }
}
