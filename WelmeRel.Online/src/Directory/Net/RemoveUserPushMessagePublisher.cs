/*
 * Defines the push messages and publishers for three events: a removed user, a closed session and
 * updated user data. Each publisher turns the IDs it is given into a message and passes it to
 * TriggerMessageAvailable from the MessagePublisher base. The updated-user publisher instead sends
 * the entry that UserDataStore holds for that ID. Each message carries a Route that picks its
 * receivers, and the publishers are told apart by their Namespace and Name pair, for example Users
 * and Removed.
 */
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Serialization;

using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Directory.Net
{
	[SerializeAttribute]
	public class UserRemovedPushMessage : IPushMessage
	{
		public Route Route
		{
			get
			{
				// Addresses the message by the removed user's ID, cast from long to int, which is
				// the form the user route takes.
				return Route.CreateUserRoute((int) this.ID);
			}
		}

		[SerializeAttribute("id")]
		public long ID { get; internal set; }
	}

	[LoadableAttribute(Description = "User removed data message publisher")]
	public class RemoveUserPushPublisher : MessagePublisher
	{
		protected RemoveUserPushPublisher()
		{}

		public void PushRemoveUser(int iUserID) {
			var userMessage = new UserRemovedPushMessage();
			// The int parameter widens into the long ID property, so every int value fits.
			userMessage.ID = iUserID;
			this.TriggerMessageAvailable(userMessage);
		}

		public override string Name {
			get {
				return "Removed";
			}
		}

		public override string Namespace {
			get {
				return "Users";
			}
		}
	}

	[SerializeAttribute]
	public class SessionClosedPushMessage : IPushMessage
	{
		public Route Route
		{
			get
			{
				// The predicate is tested against each session and matches only the session whose
				// ID equals this message's ID. UserID is serialized in the payload but plays no
				// part in routing.
				return Route.CreateCustomRoute((IPushMessage message, Session session) => session.ID == ID);
			}
		}

		[SerializeAttribute("id")]
		public long ID { get; internal set; }

		[SerializeAttribute("userId")]
		public int UserID { get; internal set; }
	}

	[LoadableAttribute(Description = "Session message publisher")]
	public class SessionClosedPushPublisher : MessagePublisher
	{
		protected SessionClosedPushPublisher()
		{}

		public void PushCloseSession(int iSessionID, int iUserID) {
			var message = new SessionClosedPushMessage();
			message.ID = iSessionID;
			message.UserID = iUserID;
			this.TriggerMessageAvailable(message);
		}

		public override string Name {
			get {
				return "Closed";
			}
		}

		public override string Namespace {
			get {
				return "Session";
			}
		}
	}

	[LoadableAttribute(Description = "User Static data message publisher")]
	public class UpdatedUserDataPushPublisher : MessagePublisher
	{
		protected UpdatedUserDataPushPublisher()
		{}

		public void PushUpdatedUser(int iUserID)
		{
			// Publishes whatever the store holds for the user at call time, so callers pass only
			// the ID and must update the store first.
			TriggerMessageAvailable(UserDataStore.GetInstance().GetByID(iUserID));
		}

		protected override void DoStart()
		{
			// The user store is initialized before the base start runs, so its data is loaded
			// before this publisher starts publishing.
			UserDataStore.GetInstance().Init();
			//Make sure the user app store is initialized after the user store. (The user app store depends on the user store.)			
			UsersInAppStore.GetSingleton();
			base.DoStart();
		}

		public override string Name
		{
			get
			{
				return "UpdatedUser";
			}
		}

		public override string Namespace
		{
			get
			{
				return "Users";
			}
		}
	}
}
