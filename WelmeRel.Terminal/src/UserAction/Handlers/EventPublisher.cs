namespace WelmeRel.Terminal.UserAction.Handlers
{
    /// <summary>
    /// Publisher ID for ObjectEventManager.Subscribe that matches every publisher of the given
    /// type (a subscription row with pub_id 0).
    /// </summary>
    public static class EventPublisher
    {
        public const int All = 0;
    }

    /// <summary>
    /// Subscriber ID for ObjectEventManager.Subscribe of a handler that is not a stored object
    /// (sub_id 0); the handler instance is created by type.
    /// </summary>
    public static class Listener
    {
        public const int All = 0;
    }
}
