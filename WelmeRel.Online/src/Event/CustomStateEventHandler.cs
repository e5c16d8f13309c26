/*
 * Delegate type for handlers that take one EventExpression and return nothing.
 */
namespace WelmeRel.Online.Event
{
    public delegate void CustomStateEventHandler(EventExpression expr);
}
