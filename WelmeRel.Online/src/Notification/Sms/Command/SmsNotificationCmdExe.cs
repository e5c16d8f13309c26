/*
 * Sends a message as an SMS over the outgoing connection. The connection must be an SmsConnection,
 * and the text goes to that connection's own MSISDN with DateTime.MinValue as its time. The
 * command is always queued with ForceAsync.
 */
using System;
using WelmeRel.Online.Notification.Command;
using WelmeRel.Online.Net.Sms;
using WelmeRel.Online.Net;
using Privitix.Directory;
using Privitix.Message.Sms;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;

namespace WelmeRel.Online.Notification.Sms.Command
{
    [Loadable(Installable = true, Description = "Sends a SMS.")]
    public class SmsNotificationCmdExe : NotificationCmdExe
    {
        /// <summary>
        /// Same send path as the WelmeRel executor, but registered under the Plain namespace.
        /// </summary>
        public override void Execute(NmeaConnection outConn, string strMessage)
        {
            SmsConnection conn = outConn as SmsConnection;
            // Only SMS connections can carry this message; any other connection throws.
            if (conn == null)
            {
                throw new GateCmdException(
                    string.Format("SMS cannot be sent over connection = {0}", outConn));
            }
            // The recipient is fixed by the connection the command runs on, not by anything in the
            // message.
            SmsMessage sms = new SmsMessage(strMessage, conn.MSISDN, DateTime.MinValue);
            conn.SmsToDevice(sms, false);
        }

        #region ICmdExeBase Members

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceAsync; }
        }
        #endregion

        #region LoadableType Members

        /// <summary>
        /// The name alone is shared with WelmeRelSmsNotificationCmdExe, so only the Plain namespace
        /// tells the two executors apart.
        /// </summary>
        public override string Name { get { return "_SmsNotification"; } }

        public override string Namespace { get { return "Plain"; } }
        #endregion
    }
}
