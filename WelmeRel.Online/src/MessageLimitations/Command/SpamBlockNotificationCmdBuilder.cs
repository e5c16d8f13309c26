using System;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.Nmea;

namespace WelmeRel.Online.MessageLimitations.Command
{
	/// <summary>
	/// Class for building routable NMEA messages which notify about
	/// message delivery to a target being blocked
	/// </summary>
	public class SpamBlockNotificationCmdBuilder : FRCMD
	{
		/// <summary>
		/// Same route as the quota notice: the batch command device of the batch command user, over
		/// tcp, for the current session's application.
		/// </summary>
		public SpamBlockNotificationCmdBuilder(string strSubscriberEmail, string strMsgType, string strTargetAddress, int iMessageLimit, int iDeliveredMessageCount, DateTime dtSince)
			: base(null, "_SpamBlockNotification", ParameterType.Nmea, 0, null)
		{
			GateUser batchCmdUser = new GateUser();
			batchCmdUser.LoadByUsername(GateUser.BATCHCMD_USERNAME);

			// Load our device that is used for issuing NMEA commands.
			Online.Directory.Device device = new Online.Directory.Device();
			// If the user or device is missing, the route uses the ID of an unloaded Device.
			device.LoadByNameAndOwner("_BATCHCMDDEVICE", batchCmdUser);

			SetRoute(new ROUTE(
					"device",
					device.ID.ToString(),
					"tcp",
					Session.CurrentSession.ApplicationID));

			// The sentence names form the contract with the executor of _SpamBlockNotification and
			// must stay in step with it.
			AddSentence(new FRVAL("SubscriberEmail", strSubscriberEmail).ToSentence());
			AddSentence(new FRVAL("MessageType", strMsgType).ToSentence());
			AddSentence(new FRVAL("TargetAddress", strTargetAddress).ToSentence());
			AddSentence(new FRVAL("MessageLimit", iMessageLimit).ToSentence());
			AddSentence(new FRVAL("DeliveredMessageCount", iDeliveredMessageCount).ToSentence());
			// The date is passed as a DateTime, and its text form depends on FRVAL's formatting.
			AddSentence(new FRVAL("DateTimeSince", dtSince).ToSentence());
		}
	}
}
