/*
 * Turns user tag store change events into UserTagPushBag messages, one per change, with the
 * operation's name as the change type. Starting subscribes to the store's change event and
 * stopping unsubscribes.
 */
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Directory.Net
{
    [Loadable(Description = "User Tag publisher")]
    public class UserTagPushPublisher : MessagePublisher
    {
        protected override void DoStart()
        {
            base.DoStart();
            // The handler is attached after the base start, so changes raised earlier are not
            // published.
            UserTagStore.GetInstance().OnUserTagStoreChanged += OnUserTagStoreChanged;
        }

        protected override void DoStop()
        {
            base.DoStop();
            // Detaching here stops the store from calling into a stopped publisher.
            UserTagStore.GetInstance().OnUserTagStoreChanged -= OnUserTagStoreChanged;
        }

        private void OnUserTagStoreChanged(UserTag tag, UserTagStore.ChangeOperation operation)
        {
            TriggerMessageAvailable(new UserTagPushBag(tag, operation.ToString()));
        }

        public override string Name
        {
            get
            {
                return "UserTag";
            }
        }

        public override string Namespace
        {
            get
            {
                return "Directory";
            }
        }
    }
}
