namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Stage of an event as the UI is told it (EventBag.EventStage); the numbers are those
    /// EventPushMessageBag.EventStage pushes: 1 started (a point), 2 ongoing, 4 stopped.
    /// </summary>
    public enum GateEventState
    {
        STATE_POINT = 1,
        STATE_ONGOING = 2,
        STATE_COMPLETED = 4
    }
}
