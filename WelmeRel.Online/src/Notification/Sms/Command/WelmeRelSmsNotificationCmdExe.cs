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
    /// <summary>
    /// Registered under the WelmeRel namespace, while the plain executor uses the same name under
    /// Plain.
    /// </summary>
    [Loadable(Installable = true, Description = "Sends a SMS.")]
    public class WelmeRelSmsNotificationCmdExe : NotificationCmdExe
    {
        public override void Execute(NmeaConnection outConn, string strMessage)
        {
            SmsConnection conn = outConn as SmsConnection;
            // Only SMS connections can carry this message; any other connection throws.
            if (conn == null)
            {
                throw new GateCmdException(
                    string.Format("SMS cannot be sent over connection = {0}", outConn));
            }
            // The message is sent to the connection's own phone number.
            SmsMessage sms = new SmsMessage(strMessage, conn.MSISDN, DateTime.MinValue);
            conn.SmsToDevice(sms, false);
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            // Always queued, like the e-mail notification.
            get { return QueueExecuteMode.ForceAsync; }
        }

        public override string Name { get { return "_SmsNotification"; } }

        public override string Namespace { get { return "WelmeRel"; } }

        /// <summary>
        /// Installing sets WelmeRelSmsNotifier to false, so GPS devices are not SMS recipients until
        /// the setting is turned on.
        /// </summary>
        public override void Install(LoadableType typeInfo)
        {
            SiteSettings settings = new SiteSettings();
            settings.LoadByNamespace(Settings.WelmeRelServerNamespace);
            settings.SetValue("WelmeRelSmsNotifier", false);
            settings.Update();

            base.Install(typeInfo);
        }
    }
    public class SmsNotificationCmdBuilder : NotificationCmdBuilder
    {
        public SmsNotificationCmdBuilder(int iSmsDeviceID, int iTemplateID, int iApplicationID)
			: base(new ROUTE("device", iSmsDeviceID.ToString(), "sms"), "_SmsNotification", iTemplateID, iApplicationID)
        {
            // The ID is already used in the route before this check runs, so zero or negative IDs
            // are rejected only afterwards.
            if (iSmsDeviceID <= 0)
                throw new ArgumentException("Device ID must be set");
        }
    }
}
