/*
 * Carries a snapshot of a user tag for pushing to sessions: its id, name, description and member
 * user ids, plus a change type string. The route delivers it only to sessions that pass the
 * tag-level access check for the tag's id.
 */
using Privitix.Directory;
using Privitix.Serialization;
using WelmeRel.Online.Net.Http.Push;
using System.Collections.ObjectModel;

namespace WelmeRel.Online.Directory.Net
{
    [Serialize]
    public class UserTagPushBag : IPushMessage
    {
        public UserTagPushBag(UserTag userTag, string strChangeType)
        {
            ID = userTag.ID;
            Name = userTag.Name;
            Description = userTag.Description;
            Users = userTag.UsersIDs;
            // Stored as given; UserTagPushPublisher passes the name of the store's change
            // operation.
            ChangeType = strChangeType;
        }

        [Serialize]
        public long ID { get; private set; }
        [Serialize]
        public string Name { get; private set; }
        [Serialize]
        public string Description { get; private set; }
        [Serialize]
        public ReadOnlyCollection<int> Users { get; private set; }
        [Serialize]
        public string ChangeType { get; private set; }

        public Route Route
        {
            get
            {
                return Route.CreateCustomRoute((IPushMessage item, Session session) =>
                {
                    // The id is read from the routed item and cast to int for the access check.
                    return session.CheckTagLevelAccess((int)item.ID);
                });
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
