/*
 * Kinds of point-of-interest events: unknown, entering, or exiting.
 */
namespace WelmeRel.PointsOfInterest.EventExpression
{
    public enum PointOfInterestAction
    {
        Unknown,
        Enter,
        Exit
    }
}
