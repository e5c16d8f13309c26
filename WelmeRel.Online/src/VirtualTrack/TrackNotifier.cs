using Privitix.Reflection;

using WelmeRel.Online.Notification;

namespace WelmeRel.Online.VirtualTrack
{
    /// <summary>
    /// Virtual track notifier that acts on the user of the incoming message.
    /// </summary>
    [Loadable(Description = "Virtual track Notifier", Installable = true)]
    public class TrackNotifier : VirtualTrackNotifier
    {
        public TrackNotifier()
        {
        }

        public override bool SupportUI
        {
            get { return false; }
        }

        /// <summary>
        /// The target user is taken from the incoming message before each call, so the base class
        /// acts on the user who sent it.
        /// </summary>
        public override void Notify(NotificationContext context)
        {
            ChildUserID = context.GateMessage.UserID;
            base.Notify(context);
        }

        public override NotifyMode NotifyPending(NotificationContext context)
        {
            ChildUserID = context.GateMessage.UserID;
            return base.NotifyPending(context);
        }

        public override void NotifyEnd(NotificationContext context)
        {
            ChildUserID = context.GateMessage.UserID;
            base.NotifyEnd(context);
        }

        /// <summary>
        /// Every TrackNotifier equals every other, so collections treat them all as one notifier.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TrackNotifier;
        }

        /// <summary>
        /// All instances share one hash code, so hash lookups agree with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return typeof(TrackNotifier).GetHashCode();
        }
    }
}
