/*
 * Chooses whether a delta is taken over time or over distance.
 */
namespace WelmeRel.Online.Event
{
    public enum DeltaExpressionDenominator
    {
        Time = 0,
        Distance = 1
    }
}
