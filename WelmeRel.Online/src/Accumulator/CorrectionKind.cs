/*
 * Kinds of accumulator correction; every non-zero value is a distinct power of two.
 */
namespace WelmeRel.Online.Accumulator
{
    public enum CorrectionKind
    {
        Any = 0,
        User = 1,
        System = 2,
        ScheduledReset = 4,
        VariableTriggeredReset = 8
    }
}
