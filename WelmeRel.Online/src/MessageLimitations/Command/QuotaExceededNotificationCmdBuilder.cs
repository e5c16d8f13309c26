/*
 * Builds a command named "_QuotaExceededNotification" that carries the details of an application's
 * exceeded message quota as name/value sentences. It uses the same name that
 * QuotaExceededNotificationCmdExe reports, and it is routed to the batch-command device owned by
 * the batch-command user.
 */
using System;
using Privitix.Nmea;
using Privitix.Directory;

namespace WelmeRel.Online.MessageLimitations.Command
{
    public class QuotaExceededNotificationCmdBuilder : FRCMD
    {
        public QuotaExceededNotificationCmdBuilder(string strSubscriberEmail, string strMsgType, string strApplicationName, int iApplicationID, int iMessageLimit, int iDeliveredMessageCount, DateTime dtSince)
			: base(null, "_QuotaExceededNotification", ParameterType.Nmea, 0, null)
        {
            Online.GateUser admin = new Online.GateUser();
            admin.LoadByUsername(Online.GateUser.BATCHCMD_USERNAME);
            // Load our device that is used for issuing NMEA commands.
            Online.Directory.Device device = new Online.Directory.Device();
            // The device is looked up by name with the batch-command user as owner, and its ID
            // becomes the device target of the route.
            device.LoadByNameAndOwner("_BATCHCMDDEVICE", admin);
            SetRoute(new ROUTE(
                    "device",
                    device.ID.ToString(),
                    "tcp",
                    Session.CurrentSession.ApplicationID));

            // Each key here must match one of the lowercased cases in
            // QuotaExceededNotificationCmdExe.DoProcessSentence. A renamed key is ignored there
            // without any error, and that field stays at its default.
            AddSentence(new FRVAL("SubscriberEmail", strSubscriberEmail).ToSentence());
            AddSentence(new FRVAL("MessageType", strMsgType).ToSentence());
            AddSentence(new FRVAL("ApplicationName", strApplicationName).ToSentence());
            AddSentence(new FRVAL("ApplicationID", iApplicationID).ToSentence());
            AddSentence(new FRVAL("MessageLimit", iMessageLimit).ToSentence());
            AddSentence(new FRVAL("DeliveredMessageCount", iDeliveredMessageCount).ToSentence());
            AddSentence(new FRVAL("DateTimeSince", dtSince).ToSentence());
        }
    }
}
