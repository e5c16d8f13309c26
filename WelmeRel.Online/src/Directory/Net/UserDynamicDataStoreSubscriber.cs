/*
 * Reacts to user object events once their transaction has finished. An Update whose second
 * argument is true re-reads the user, builds a dynamic-data bag from the sender's track point,
 * speed and activity time plus the re-read attributes, and hands it to the publisher, which holds
 * it until the dynamic store is ready and pushes only what the store's update returns. The static
 * user data is refreshed after that, while a Removing event clears the user's cached data.
 */
using System;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.ObjectEvent;
using WelmeRel.Online.Net.Http.Push;
using Privitix;
using Privitix.Geo;
using System.Linq;

namespace WelmeRel.Online.Directory.Net
{
    public class UserDynamicDataStoreSubscriber : ISubscriber
    {
        public int ID
        {
            get { return 0; }
        }

        public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            // Only the service process reacts, and only after its transaction has committed
            // successfully.
            if (GateApplication.IsService)
            {
                TransactionDoneHelper.OnTransactionDone((trans, success) => 
                    {
                        if (success)
                        {
                            // Both branches need a GateUser sender, so any other sender, or any
                            // operation other than Update or Removing, does nothing.
                            var sendingUser = sender as GateUser;
                            var parameters = arg as object[];

                            // parameters[1] must be true for an Update to trigger a push. The code
                            // fails if it is not a bool.
                            if (sendingUser != null && strOperation.Equals("Update", StringComparison.InvariantCultureIgnoreCase) &&
                                parameters != null && parameters.Length > 1 && (bool)parameters[1])
                            {
                                var publisher = MessagePublisherRepository.GetPublisher<UserDynamicDataPushPublisher>();
                                // Without a registered publisher, the static store is not
                                // refreshed either.
                                if (publisher != null)
                                {
                                    // pushNewUser
                                    var user = new GateUserReader().GetFullUsersByIDs(new int[]{sendingUser.ID}, 0, 1).First();
                                    // Track point, speed and activity time come from the sending
                                    // object, while attributes come from the user just read back.
                                    var message = new UserDynamicDataPushBag(sendingUser.ID)
                                    {
                                        TrackPoint = sendingUser.TrackPoint,
                                        CalculatedSpeed = sendingUser.CalculatedSpeed,
                                        DeviceActivity = sendingUser.DeviceActivity,
                                    };

                                    // Attributes are keyed by name, so a later attribute with the
                                    // same name replaces an earlier one.
                                    foreach (var attribute in user.Attributes)
                                    {
                                        message.Attributes[attribute.Name] = attribute;
                                    }

                                    publisher.EnqueueMessage(message);

                                    var datastore = UserDataStore.GetInstance();
                                    datastore.UpdateStaticData(user.ToStaticBag());
                                }
                            }
                            else if (sendingUser != null && strOperation.Equals("Removing", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var datastore = UserDataStore.GetInstance();
                                // Removing a user drops its cached data; nothing is pushed for it.
                                datastore.ClearUserData(sendingUser.ID);
                            }
                        }
                    });
            }
            
        }
    }
}
