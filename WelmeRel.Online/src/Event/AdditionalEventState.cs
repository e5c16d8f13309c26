namespace WelmeRel.Online.Event
{
    /// <summary>
    /// class that is used when an event is triggered to bring extra informatio
    /// </summary>
    public class AdditionalEventState
    {
        /// <summary>
        /// The notification result.
        /// </summary>
        /// <remarks>
        /// This is used when another subscriber of the event wants to know that the result from the notification was.
        /// Also the eventhandler that fires the notification will set this flag.
        /// </remarks>
        public bool Result { get; set; }

        /// <summary>
        /// Which notifier group that the notifcations are executed for.
        /// </summary>
        /// <remarks>
        /// This is a comma separated list of notifier groups that the notifications are sent to
        /// </remarks>
        public string NotifierGroup { get; set; }

    }
}
