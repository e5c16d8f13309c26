/*
 * Forwards the sentences of a queued _ExternalNotification command to the outgoing device's static
 * IP over the route's tcp or http transport, and emails an alert when delivery keeps failing.
 * DoProcessSentence wraps every sentence into one FRCMD and keeps RULE_NAME and APPLICATION_NAME
 * for the alert text. Commit sends the wrapper and then clears the device's entry in a static
 * table of last alert times. OnFailureNotificationRequired reads that table so that each address
 * gets at most one alert per day.
 */
using Privitix.Nmea;
using Privitix.Message;
using WelmeRel.Client;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Notification.Email;
using WelmeRel.Online.Notification.Email.Command;
using NLog;
using System;
using System.Collections;
using Privitix.Profiling;
using Privitix.Reflection;
using Privitix.Threading;
using WelmeRel.Online.Net;
using Privitix.Directory;
using Privitix.DAO;
using System.Threading;

namespace WelmeRel.Online.Command.Outgoing {
    [Loadable(Installable = true, Description = "WelmeRel implementation of _ExternalNotification. Sends data to external server.")]
    public class WelmeRelExternalNotificationCmdExe : OutgoingCmd {
        /// <summary>
        /// FRCMD subclass that exists to expose AddSentence. It is built with the command name
        /// _ExternalNotification and the NMEA parameter type.
        /// </summary>
        private class ForwardCommand : FRCMD {
            internal ForwardCommand()
                : base(null, "_ExternalNotification", ParameterType.Nmea, 0, null) {
            }

            internal void Add(Sentence s) {
                AddSentence(s);
            }
        }

        /// <summary>
        /// One wrapper per command instance; it collects the sentences in arrival order and Commit
        /// sends it whole.
        /// </summary>
        private ForwardCommand m_CmdWrapper = new ForwardCommand();
        Logger m_nlog = LogManager.GetCurrentClassLogger();
        private string ruleName;
        private string appName;
        /// <summary>
        /// Static, so every instance locks the same object that guards the static
        /// failedExternalDevices table.
        /// </summary>
        private static ReaderWriterLock m_rwLock = new ReaderWriterLock();

        protected System.Threading.ReaderWriterLock FailedExternalDevicesLock {
            get {
                return m_rwLock;
            }
        }

        #region Overrides
        public override bool RequiresAck {
            get {
                return false;
            }
        }

        public override void Begin() {
        }
        /// <summary>
        /// Every sentence goes into the forwarded command, FRVAL or not. Only the two named FRVAL
        /// values are also kept, and a later one with the same name overwrites the earlier.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence) {
            m_CmdWrapper.Add(sentence);

            if (FRVAL.IsFRVAL(sentence) == true) {
                FRVAL fval = new FRVAL(sentence);
                if (fval.IsName("RULE_NAME")) {
                    ruleName = fval.Value;
                } else if (fval.IsName("APPLICATION_NAME")) {
                    appName = fval.Value;
                }
            }
        }
        public override void Commit() {
            string hostname = OutgoingDevice.StaticIP;
            int port = OutgoingDevice.StaticPort;

            //the route transport is not set in stone, so the implementation will have to support both http and tcp.
            if (ROUTE.Transport == "tcp") {
                WelmeRelClientCmd client = new WelmeRelClientCmd(hostname, port);
                try {
                    // Disconnect runs in finally, so the connection is closed even when connecting
                    // or sending throws, and the exception still propagates.
                    client.Connect();
                    client.CmdToServer(m_CmdWrapper);
                } finally {
                    client.Disconnect();
                }
            }else if (ROUTE.Transport == "http") {
                try {
                    // Try and profile the external request.
                    ProfilerManager.Profile("CommandNotifier", hostname);
                    System.Collections.Generic.KeyValuePair<System.Net.HttpStatusCode, string> requestResult = Privitix.Web.Http.Request.Get(hostname, m_CmdWrapper);
                    // Only 2xx codes count as success. For example, 204 passes, while 302 or 404
                    // raise GateParseException carrying the response body and code.
                    if (requestResult.Key >= System.Net.HttpStatusCode.MultipleChoices || requestResult.Key < System.Net.HttpStatusCode.OK) {
                        throw new GateParseException(string.Format("Invalid response: {0} StatusCode = {1}", requestResult.Value, requestResult.Key));
                    }
                }catch(System.Net.WebException wExc) {
                    // The original WebException is kept as the inner exception.
                    throw new GateConnectException(string.Format("_ExternalNotification could not connect to {0}", hostname),wExc);
                } finally {
                    //Disable profiling in all cases
                    ProfilerManager.EndProfile("CommandNotifier");
                }
            }
           
            // Reached only when no send threw. Storing DateTime.MinValue clears the last-alert
            // time, so the first alert after a later failure is allowed at once.
            InsertHashtable(OutgoingDevice.StaticIP, DateTime.MinValue);
            base.Commit();
        }
        #endregion
        public override void Rollback() {
        }
        public override string Name {
            get {
                return "_ExternalNotification";
            }
        }
        public override string Namespace {
            get {
                return "WelmeRel";
            }
        }

        public override Privitix.Message.QueueExecuteMode QueueExecuteMode {
            get {
                return QueueExecuteMode.DoNotCare;
            }
        }
        public override DeliveryStatus ChangeStatusForPending {
            get {
                return DeliveryStatus.Queued;
            }
        }

        /// <summary>
        /// Alerts only when failure notification is enabled and the queue item's retry count has
        /// reached the threshold.
        /// </summary>
        public override void OnFailureNotificationRequired() {
            SiteSettings settings = Privitix.Directory.SettingsManager.GetSiteSettings();
            int retryCount;
            object mailAlertAttemptCountObject = settings.GetValue("QUEUE_ERRORS_FAILURE_ALERT_RETRY_COUNT");
            // The threshold defaults to 2 and never goes below 2. A missing, non-numeric or
            // smaller setting such as 1 becomes 2, while 5 stays 5.
            if (mailAlertAttemptCountObject == null ||
                !int.TryParse(mailAlertAttemptCountObject.ToString(), out retryCount) || retryCount < 2) {
                retryCount = 2;
            }

            if (IsFailureNotificationEnabled && CmdQueueItemBag.RetryCount >= retryCount) {
                // Allows one alert per address per day: an alert stored at 10:00 lets this check
                // pass again from 10:00 the next day. An address with no entry reads as MinValue
                // and passes immediately.
                if (GetValueHashtable(OutgoingDevice.StaticIP).AddDays(1) <= DateTime.UtcNow) {
                    object mailAlertUserObject = settings.GetValue("QUEUE_ERRORS_FAILURE_ALERT_SUBSCRIBER_EMAIL");
                    string email = mailAlertUserObject != null ? (string)mailAlertUserObject : null;
                    // Without a configured subscriber address, the default site administrator's
                    // email is used. If neither gives an address, nothing is sent and no time is
                    // recorded.
                    if (string.IsNullOrEmpty(email)) {
                        GateUser siteAdmin = GateUser.GetDefaultSiteAdminAdministrator();
                        if (siteAdmin != null) {
                            email = siteAdmin.Email;
                        }
                    }
                    if (!string.IsNullOrEmpty(email)) {
                        SystemUser sysUser = new SystemUser();
                        using (AuthenticationManager.SwitchUser(sysUser)) {
                            // The time is stored before sending, so a failed email still
                            // suppresses further alerts for a day. The message text reads this
                            // same stored time back.
                            InsertHashtable(OutgoingDevice.StaticIP, DateTime.UtcNow);
                            string content = string.Format("<p>Hi, this is an automated email from your WelmeRel Server</p>" +
                                " External notification failed to send to the address: {0} at {1}. Server: {2}. Application name: {3}. Event rule name: {4}",
                                OutgoingDevice.StaticIP, GetValueHashtable(OutgoingDevice.StaticIP).ToString(), ServerHostname.GetServerHostname()
                                , appName, ruleName);

                            // Create a client to the server
                            Net.Direct.WelmeRelClientDirect cmdChannel = new Net.Direct.WelmeRelClientDirect();
                            // Send errors are logged and swallowed, so the failure handler itself
                            // does not throw; Disconnect runs either way.
                            try {
                                // Auto authorization required for Direct connections.
                                cmdChannel.Connect(sysUser);

                                cmdChannel.CmdToServer(new SendEmailOutgoingCmdBuilder(null, email, "WelmeRel external notification failed", content, true));
                            }
                            catch (Exception ex) {
                                m_nlog.ErrorException(string.Format("Error when sending email to address '{0}'", email), ex);
                            }
                            finally {
                                cmdChannel.Disconnect();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances, so one address's alert time spans every command.
        /// The lock guarding it is static and shared as well.
        /// </summary>
        public static Hashtable failedExternalDevices = new Hashtable();

        private void InsertHashtable(string key, DateTime value) {
            using (TimedReaderWriterLock.WriterLock(FailedExternalDevicesLock)) {

                //if it the key already is in the hashtable it will be replaced
                failedExternalDevices[key] = value;
            }
        }
        /// <summary>
        /// A missing key yields DateTime.MinValue, which the one-day check treats as never alerted.
        /// </summary>
        private DateTime GetValueHashtable(string key) {
            DateTime datetimeObj = DateTime.MinValue;
            using (TimedReaderWriterLock.ReaderLock(FailedExternalDevicesLock)) {
                if (failedExternalDevices[key] != null) {
                    datetimeObj = (DateTime)failedExternalDevices[key];
                }
            }
            return datetimeObj;
        }

        public override void Upgrade(Privitix.Reflection.LoadableType typeInfo) {
            base.Upgrade(typeInfo);

            // Only when upgrading from a version below 4.0.0.3247: failure notification is turned
            // on for the record found under device definition 0 and this name, inside one
            // transaction.
            if (new Version(typeInfo.OldVersion) < new Version(4, 0, 0, 3247)) {
                using (AutoTransaction tr = new AutoTransaction()) {
                    GateCmd cmd = new GateCmdReader().GetByDeviceDefinitionAndName(0, "_ExternalNotification");
                    cmd.WriteFailureNotificationEnabled(true);

                    tr.Commit();
                }
            }
        }
    }
}
