/*
 * Exposes administrator service calls for network listeners, firewall rules, port and IP
 * connection tests, and logins from unknown devices. Every public method first resolves the
 * session for the given application ID and asserts the "_SiteAdminUILogin" privilege before
 * reading or changing anything. Listener and firewall work goes to the gateway as commands through
 * SendCommandTrusted, and the GenericCmd that comes back is parsed here; connection tests, failed
 * logins, users and templates go through local manager and reader objects. GetListeners and
 * GetFailedLogins both run failed logins through m_filterExistingUsersAndDevices.
 * AssignDeviceToNewDeviceUserInApplication turns one failed login into a user plus a device and
 * then clears the login caches.
 */
using System;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Profiling;
using Privitix.Serialization;
using Privitix.Web.Services;
using NLog;
using System.Collections.Generic;
using System.Net;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;
using WelmeRel.Online.UnknownDevice;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using Privitix.Message;
using Privitix.License;
using Privitix.Templating;
using WelmeRel.VehicleTracker;
using WelmeRel.Online;
using WelmeRel.Online.Directory.Command;
using WelmeRel.FireWallControl;

namespace WelmeRel.Net.Service
{
    using AuthenticationManager = Privitix.Directory.AuthenticationManager;
    /// <summary>
    /// NetFacade creates instances of Services that perform actions on or retrieve information 
    /// from the WelmeRel application.
    /// </summary>
    public abstract class NetFacade : ServiceFacadeBase
    {   
        /// <summary>
        /// One static NLog logger, shared by all instances, that every catch block in this class
        /// writes to.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        
        
        /// <summary>
        /// Get a list of active network listeners.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper GetListeners(int iApplicationID) 
        {
            // The outer try only logs and rethrows; per-row parse errors are handled inside the
            // loop, so one bad row does not fail the whole call.
            try
            {
                Session oSession = GetSession(iApplicationID);
                // The privilege check runs before any connection test, failed login or gateway
                // data is read.
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // fetch connection tests beforehand
                ListenerConnectionTestManager oListenerConnectionTestManager = new ListenerConnectionTestManager();
                // Copied into a mutable list so each test can be removed once a listener row has
                // taken it, which shrinks the search for later rows.
                List<ListenerConnectionTestBag> lstConnectionTests = new List<ListenerConnectionTestBag>(oListenerConnectionTestManager.GetAll());

                // fetch all failed logins beforehand
                UnknownDeviceManager oFLManager = new UnknownDeviceManager();
                // Starts empty and is replaced below by the filtered, converted failed logins.
                List<FailedLoginViewBag> lstListenerFailedLogins = new List<FailedLoginViewBag>();
                Privitix.Localization.TimeZone tz = oSession.Locale.TimeZone;
                // Works out "today" in the session's time zone, not the server's.
                DateTime currentDate = oSession.Locale.TimeZone.ToLocalTime(DateTime.UtcNow);
                // Local midnight is turned back into UTC: with a session zone of UTC+2 and a local
                // time of 01:30, Date gives local 00:00, which becomes 22:00 UTC on the previous
                // day.
                currentDate = tz.ToUniversalTime(currentDate.Date);
                // The failed-login window starts seven local days before that midnight.
                DateTime dtPointDate = currentDate.AddDays(-7);

                // Failed logins are read once, as the manager returns them from dtPointDate
                // onward, before the listener loop starts.
                List<FailedLoginBag> lstFailedLogins = new List<FailedLoginBag>(oFLManager.GetLatestForDistinctIDAndPortFromDate(dtPointDate));
                // to avoid errors filter out failed logins with existing users and devices
                List<FailedLoginBag> lstFailedLoginsWithoutExistingUsersOrDevices = m_filterExistingUsersAndDevices(lstFailedLogins);
                // Converted to view bags so they can be attached directly to each listener view.
                lstListenerFailedLogins = lstFailedLoginsWithoutExistingUsersOrDevices.ConvertAll<FailedLoginViewBag>((bag) => { return new FailedLoginViewBag(bag); });

                List<NmeaListenerView> lstNmeaListeners = new List<NmeaListenerView>();
                // The listener list comes from the gateway, not from local storage, so it shows
                // the gateway's running state.
                SelectListenersCmdBuilder selectPortsCmd = new SelectListenersCmdBuilder();
                GenericCmd actionResponse = this.SendCommandTrusted(selectPortsCmd);
                // The gateway response is read as a table; each FRROW holds one listener's fields
                // as strings.
                TableCmdBuilder tableCmd = new TableCmdBuilder(actionResponse);
                foreach (FRROW row in tableCmd.GetRows())
                {
                    NmeaListenerView portView = new NmeaListenerView();
                    // Declared outside the try so the catch message can report it; it stays 0 if
                    // the ListenerID field itself fails to parse.
                    int iListenerID = 0;
                    try
                    {
                        // int.Parse throws on a missing or non-numeric field; that is caught below
                        // and the row is skipped.
                        iListenerID = int.Parse(row.GetField("ListenerID"));
                        portView.ListenerID = iListenerID;
                        // IsStarted arrives as text and is converted to bool by FRVAL.ToValue.
                        portView.IsStarted = (bool)FRVAL.ToValue(row.GetField("IsStarted"), typeof(bool));
                        portView.Description = row.GetField("Description");
                        portView.ServerPort = int.Parse(row.GetField("ServerPort"));
                        portView.ServerAddress = row.GetField("ServerAddress");
                        portView.Connections = int.Parse(row.GetField("Connections"));
                        portView.Transport = row.GetField("Transport");
                        portView.ProtocolID = row.GetField("ProtocolID");

                        // Find returns the first test with this ListenerID, and only that one is
                        // attached.
                        ListenerConnectionTestBag portConnectionTest = lstConnectionTests.Find((tst) => tst.ListenerID == iListenerID);
                        if (portConnectionTest != null)
                        {
                            portView.LastConnectionTestDate = portConnectionTest.TestDate;
                            portView.ConnectionTestSuccess = portConnectionTest.TestSuccess;
                            // Removing the matched test means a later row with the same ListenerID
                            // cannot receive it again.
                            lstConnectionTests.Remove(portConnectionTest);
                        }

                        // A failed login matches only when its protocol is set, its port is
                        // nonzero, and protocol, port and transport all equal the listener's. A
                        // login with a null ProtocolStringID, for example, is attached to no
                        // listener.
                        List<FailedLoginViewBag> listenerFailedLogins = lstListenerFailedLogins.FindAll((failedLogin) =>
                            failedLogin.ProtocolStringID != null
                            && failedLogin.ProtocolStringID == portView.ProtocolID
                            && failedLogin.Port != 0
                            && failedLogin.Port == portView.ServerPort
                            && failedLogin.Transport == portView.Transport
                            );

                        // Matched logins are attached to this listener and then taken out of the
                        // shared pool, so they are not offered to the next row as well.
                        if (listenerFailedLogins != null)
                        {
                            portView.FailedLogins = listenerFailedLogins;
                            lstListenerFailedLogins.RemoveAll((failedLogin) =>
                            failedLogin.ProtocolStringID == portView.ProtocolID
                            && failedLogin.Port == portView.ServerPort
                            && failedLogin.Transport == portView.Transport
                            );
                        }

                        // Reached only when every field above parsed, so a listener with a bad
                        // field is left out of the result.
                        lstNmeaListeners.Add(portView);
                    }
                    catch (Exception ex)
                    {
                        // The message names the listener and application so the skipped row can be
                        // found; iListenerID reads 0 if the ID itself was unparseable.
                        string sError = string.Format("Error parsing a row for ListenerID {0} in response from _SelectListeners command in application {1}. ", iListenerID, iApplicationID);
                        // The error goes to the profiler and to NLog, and the loop moves on to the
                        // next row.
                        ProfilerManager.Profile("Error", sError + ex.Message);
                        ProfilerManager.EndProfile("Error");
                        m_nlog.ErrorException(ex.GetType().FullName, ex);
                    }
                }

                // Sorted by Description with the culture-sensitive string.CompareTo, so the order
                // does not depend on gateway row order.
                lstNmeaListeners.Sort((a, b) =>
                {
                    return a.Description.CompareTo(b.Description);
                }
                );

                // The list is wrapped under the name "result", the key every method here uses for
                // its return value.
                return new SerializationWrapper(lstNmeaListeners, "result");
            }
            catch (Exception ex)
            {
                // Logged with the exception type name, then rethrown with throw; so the original
                // stack trace is kept.
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Update a listener (will restart if it is running)
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="listener"></param>
        public void UpdateListener(int iApplicationID, NmeaListenerView listener)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // Only ListenerID, ServerAddress and ServerPort come from the view; the other
                // constructor arguments are fixed to false, 0 and null, so Description, Transport
                // and the rest of the view are not sent.
                NmeaListenerBag listenerBag = new NmeaListenerBag(listener.ListenerID, false, listener.ServerAddress, listener.ServerPort, 0, null);
                UpdateListenerCmdBuilder cmd = new UpdateListenerCmdBuilder(listenerBag);
                // The gateway response is not inspected; a failure reaches the caller only as an
                // exception from the send.
                this.SendCommandTrusted(cmd);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Start a listener
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="listener"></param>
        public void StartListener(int iApplicationID, NmeaListenerView listener)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // Only ListenerID is read from the view; its other fields are ignored.
                StartListenerCmdBuilder cmd = new StartListenerCmdBuilder(listener.ListenerID);
                this.SendCommandTrusted(cmd);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Stop a listener
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="listener"></param>
        public void StopListener(int iApplicationID, NmeaListenerView listener)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // As in StartListener, only ListenerID is used.
                StopListenerCmdBuilder cmd = new StopListenerCmdBuilder(listener.ListenerID);
                this.SendCommandTrusted(cmd);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Update the connection test time and result
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="listener"></param>
        public void UpdateConnectionTest(int iApplicationID, NmeaListenerView listener)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // The test time is set on the server and overwrites any date the caller sent; it
                // is stored in UTC.
                listener.LastConnectionTestDate = DateTime.UtcNow;
                // The result must be supplied by the caller; without it nothing is written.
                if (!listener.ConnectionTestSuccess.HasValue)
                    throw new ArgumentException("ConnectionTestSuccess must have a value");

                // The stored record takes its listener ID, the date just set, and the success
                // flag; the first argument is fixed at 0.
                ListenerConnectionTestBag testBag = new ListenerConnectionTestBag(0, listener.ListenerID, listener.LastConnectionTestDate.Value, listener.ConnectionTestSuccess.Value);
                ListenerConnectionTestManager session = new ListenerConnectionTestManager();
                // Written through the local manager, not the gateway. GetListeners later reads
                // these records back through GetAll.
                session.UpdateListenerConnectionTest(testBag);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Test the firewall for a specific port
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iPort"></param>
        /// <param name="arrTests"></param>
        /// <returns></returns>
        public SerializationWrapper TestPort(int iApplicationID, int iPort, string[] arrTests, string strServiceUrl)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                ConnectionTestWebRequest oTest;
                // A null or empty URL falls back to the parameterless constructor, so the caller
                // may omit the service address.
                if (!string.IsNullOrEmpty(strServiceUrl))
                    oTest = new ConnectionTestWebRequest(strServiceUrl);
                else
                    oTest = new ConnectionTestWebRequest();
                // The integer returned by the test is passed back to the caller unchanged.
                int value = oTest.TestPort(iPort, arrTests);
                return new SerializationWrapper(value, "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Get the IP address reported by the connection test service
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper GetIP(int iApplicationID, string strServiceUrl)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                ConnectionTestWebRequest oTest;
                // Uses the same URL fallback as TestPort.
                if (!string.IsNullOrEmpty(strServiceUrl))
                    oTest = new ConnectionTestWebRequest(strServiceUrl);
                else
                    oTest = new ConnectionTestWebRequest();
                
                // Returns whatever address the test service reports, which can differ from the
                // local addresses given by GetLocalIPs.
                return new SerializationWrapper(oTest.GetIP(), "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Get a list of the local IP addresses of the WelmeRel Server
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper GetLocalIPs(int iApplicationID)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // Resolves this machine's own host name to get its addresses, IPv4 and IPv6 alike.
                IPAddress[] arrAddresses = Dns.GetHostAddresses(Dns.GetHostName());
                List<IPAddress> nonLoopBackAddresses = new List<IPAddress>(arrAddresses);
                nonLoopBackAddresses.RemoveAll((ip) => IPAddress.IsLoopback(ip));
                // Returned as text so the result serializes as plain strings.
                List<string> lstAddresses = nonLoopBackAddresses.ConvertAll<string>((ip) => ip.ToString());

                return new SerializationWrapper(lstAddresses, "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Check if firewall control is supported on the machine WelmeRel runs at.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper SupportsFirewallControl(int iApplicationID)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                FireWallControlCmdBuilder cmd = new FireWallControlCmdBuilder();
                // The single "CheckSupportsFirewallControl" flag tells the firewall command to
                // answer a capability question instead of changing a rule.
                cmd.AddFRVal(new FRVAL("CheckSupportsFirewallControl", "true"));
                GenericCmd response = this.SendCommandTrusted(cmd);

                // The answer is the first response parameter; Convert.ToInt64 throws if it is not
                // numeric, and that is logged and rethrown below.
                long value = Convert.ToInt64(response.GetParameter(0));

                return new SerializationWrapper(value, "result");
            }
            catch (Exception ex)
            {
                // Logged with Type.ToString rather than FullName; the exception is still rethrown.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Verify is allowance of protocol type on port
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iPort"></param>
        /// <param name="strProtocolType"></param>
        /// <returns></returns>
        public SerializationWrapper ProtocolAllowedOnPort(int iApplicationID, int iPort, string strProtocolType)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                FireWallControlCmdBuilder cmd = new FireWallControlCmdBuilder();
                // The port and protocol are sent along with the check flag, so the gateway
                // evaluates this exact pair.
                cmd.AddFRVal(new FRVAL("CheckProtocolAllowedOnPort", "true"));
                cmd.AddFRVal(new FRVAL("ProtocolType", strProtocolType));
                // The port goes over the wire as text.
                cmd.AddFRVal(new FRVAL("PortNr", iPort.ToString()));
                GenericCmd response = this.SendCommandTrusted(cmd);

                long value = Convert.ToInt64(response.GetParameter(0));

                return new SerializationWrapper(value, "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Allow or disallow protocol type on port
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iPort"></param>
        /// <param name="strProtocolType"></param>
        /// <param name="strProtocolAction"></param>
        /// <returns></returns>
        public SerializationWrapper ControlFirewallPort(int iApplicationID, int iPort, string strProtocolType, string strProtocolAction)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // The match is exact and case-sensitive: "tcp" and "udp" pass, while "TCP", null
                // and "" are rejected before anything is sent.
                if (String.IsNullOrEmpty(strProtocolType) || (strProtocolType != "tcp" && strProtocolType != "udp"))
                {
                    throw new ArgumentException("strProtocolType must be tcp or udp");
                }
                // Same exact rule for the action: only lowercase "allow" or "disallow" is
                // accepted.
                if (String.IsNullOrEmpty(strProtocolAction) || (strProtocolAction != "allow" && strProtocolAction != "disallow"))
                {
                    throw new ArgumentException("strProtocolAction must be allow or disallow");
                }

                FireWallControlCmdBuilder cmd = new FireWallControlCmdBuilder();
                cmd.AddFRVal(new FRVAL("PortNr", iPort.ToString()));
                // The rule name is built from the protocol and port. For example, udp on port 5001
                // gives "WelmeRel UDP 5001".
                cmd.AddFRVal(new FRVAL("ApplicationName", "WelmeRel " + strProtocolType.ToUpper() + " " + iPort));
                // The protocol is sent in lowercase as validated; only the rule name uses the
                // uppercase form.
                cmd.AddFRVal(new FRVAL("ProtocolType", strProtocolType));
                cmd.AddFRVal(new FRVAL("ProtocolAction", strProtocolAction));
                GenericCmd response = this.SendCommandTrusted(cmd);

                // The numeric result of the gateway's firewall change is returned as is.
                long value = Convert.ToInt64(response.GetParameter(0));

                return new SerializationWrapper(value, "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all logins that are unknown to the registry.
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        public SerializationWrapper GetFailedLogins(int iApplicationID)
        {
            try
            {
                Session oSession = GetSession(iApplicationID);
                oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

                // The same failed-login source as GetListeners, but without matching them to
                // listeners.
                UnknownDeviceManager oFLManager = new UnknownDeviceManager();
                List<FailedLoginViewBag> lstFailedLogins = new List<FailedLoginViewBag>();

                // The inner try turns any read or filter failure into an empty result that is
                // logged, not an error for the caller.
                try
                {

                    // Here the window starts at UTC midnight minus seven days, not session-local
                    // midnight as in GetListeners; at 01:30 UTC the start is 00:00 UTC seven days
                    // earlier.
                    List<FailedLoginBag> bags = new List<FailedLoginBag>(oFLManager.GetLatestForDistinctIDAndPortFromDate(DateTime.UtcNow.Date.AddDays(-7)));

                    // to avoid errors filter out failed logins with existing users and devices
                    List<FailedLoginBag> lstFailedLoginsWithoutExistingUsersOrDevices = m_filterExistingUsersAndDevices(bags);
                    // Reached only when reading and filtering succeed; otherwise lstFailedLogins
                    // stays the empty list created above.
                    lstFailedLogins = lstFailedLoginsWithoutExistingUsersOrDevices.ConvertAll<FailedLoginViewBag>((bag) => { return new FailedLoginViewBag(bag); });
                }
                catch (Exception ex)
                {
                    string sError = string.Format("Error getting failed logins in application {0}. ", iApplicationID);
                    ProfilerManager.Profile("Error", sError + ex.Message);
                    ProfilerManager.EndProfile("Error");
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                }

                // On an inner failure this still returns "result", holding an empty list.
                return new SerializationWrapper(lstFailedLogins, "result");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a list of applications that has the same user template as the Device usertemplate has with Guid 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01.
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public SerializationWrapper GetApplicationsWithDeviceUserTemplate(int appId)
        {
            // This method has no try/catch, so exceptions reach the caller without being logged
            // here.
            Session oSession = GetSession(appId);
            oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });
            TemplateManager templateManager = new TemplateManager();

            Guid templateGuid = new Guid("1c6bee78-9a40-410f-ae47-1bd1aa4f5e01");
            ApplicationReader appReader = new ApplicationReader();
            // Despite its name, this list holds every application the reader returns; the
            // filtering happens in the loop below.
            List<ApplicationBag> lstAppsWithVehicleTrackerTemplate = new List<ApplicationBag>(appReader.GetAll(0, -1));
            List<ApplicationBag> lstAppWithFittingUserTemplate = new List<ApplicationBag>();

            foreach (ApplicationBag appBag in lstAppsWithVehicleTrackerTemplate)
            {
                // First step: the application must have a non-deleted template for the
                // VehicleTrackerApplication type.
                TemplateBag templator = templateManager.GetTemplateByObject(appBag.ID, typeof(VehicleTrackerApplication).FullName);
                if (templator != null && !templator.Deleted)
                {
                    // Second step: under that application template, the device user template Guid
                    // must resolve to a non-deleted template.
                    TemplateBag userTemplator = templateManager.GetTemplateByGuid(templateGuid, templator.ID);
                    if (userTemplator != null && !userTemplator.Deleted)
                    {
                        // An application is listed only when both steps succeed; any other
                        // application is left out silently.
                        lstAppWithFittingUserTemplate.Add(appBag);
                    }
                }
            }
            return new SerializationWrapper(lstAppWithFittingUserTemplate, "result");
        }

        /// <summary>
        /// Creates a new user from the credentials given in the failed login. 
        /// The failed login's own username is used if it has no domain and both username and password are filled, otherwise the given username.
        /// After that it is assigned to the target application with the characteristics of the user Guid 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01.<para/>
        /// The failed login is added as a new device for the created user. The created user is removed again if the device could not be created.<para/>
        /// Suggested to be executed for a SYSTEM application that can create applications.
        /// </summary>
        /// <param name="appId">Id to the application the UnknownDevice settings are made.</param>
        /// <param name="iTargetApplicationId">Id to the application where the user/device is created.</param>
        /// <param name="iDeviceDefinitionId">The selected device type index in the device type list.</param>
        /// <param name="iFailedLoginID">The ID of the failed login where the credentials is taken from.</param>
        /// <param name="strUsername">The username for the new user.</param>
        /// <param name="strName">The name for the new user.</param>
        public void AssignDeviceToNewDeviceUserInApplication(int appId, int iTargetApplicationId, int iDeviceDefinitionId, int iFailedLoginID, string strUsername, string strName)
        {
            Session oSession = GetSession(appId);
            oSession.AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });
            // All arguments are checked before anything is loaded or written.
            if (string.IsNullOrEmpty(strUsername))
                throw new ArgumentException("strUsername can not be null or empty");
            if (string.IsNullOrEmpty(strName))
                throw new ArgumentException("strName can not be null or empty");
            if (iTargetApplicationId <= 0)
                throw new ArgumentException("iTargetApplicationId must be greated than zero");
            if (iDeviceDefinitionId <= 0)
                throw new ArgumentException("iDeviceDefinitionId must be greated than zero");

            Application targetApp = new Application();
            targetApp.LoadByID(iTargetApplicationId);

            UnknownDeviceManager unknownDeviceManager = new UnknownDeviceManager();
            // The failed login supplies the credentials and the domain, and later the device's
            // serial number or MSISDN.
            FailedLoginBag failedLogin = unknownDeviceManager.GetByID(iFailedLoginID);
            if (failedLogin == null)
                throw new ArgumentException(String.Format("A failed login with ID {0} does not exist", iFailedLoginID));

            // use the failed login's own username when it carries full credentials
            string newUsername = m_getRestrictedUsername(failedLogin);
            // For example, a login with domain "imei" returns null here, so the caller's
            // strUsername is used.
            if (newUsername == null)
            {
                newUsername = strUsername;
            }

            TemplateManager templateManager = new TemplateManager();
            // The target application must have its own non-deleted VehicleTrackerApplication
            // template; the role, tag and user template Guids below are resolved under it.
            TemplateBag vehicleTrackerAppTemplator = templateManager.GetTemplateByObject(iTargetApplicationId, typeof(VehicleTrackerApplication).FullName);
            if (vehicleTrackerAppTemplator == null || vehicleTrackerAppTemplator.Deleted)
                throw new TemplateException(string.Format("Could not find template for target application ID {0}", iTargetApplicationId));

            Guid userTemplateGuid = new Guid("1c6bee78-9a40-410f-ae47-1bd1aa4f5e01");

            // templator.ObjectID, used below as the user's UserTemplateID, comes from this lookup.
            TemplateBag templator = templateManager.GetTemplateByGuid(userTemplateGuid, vehicleTrackerAppTemplator.ID);
            if (templator == null || templator.Deleted)
                throw new TemplateException(string.Format("Device UserTemplate 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01 was not found for application ID {0}", iTargetApplicationId));

            UserTemplateBag deviceUserTemplateBag = null;
            UserTemplateReader userReader = new UserTemplateReader();
            // Finds the user template whose own template carries the device user template Guid;
            // the first match wins. Its Items supply the default roles and tags.
            foreach (UserTemplateBag bag in userReader.GetUserTemplates(iTargetApplicationId))
            {
                TemplateBag tempBag = templateManager.GetTemplateByObject(bag.ID, typeof(UserTemplate).FullName);
                if (tempBag != null && !tempBag.Deleted && tempBag.TemplateGuid == userTemplateGuid)
                {
                    deviceUserTemplateBag = bag;
                    break;
                }
            }

            if (deviceUserTemplateBag == null)
                throw new TemplateException("Could not find user template bag from the existing Guid 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01.");

            // Created outside the transaction so the catch block after AssignDevice can still
            // reach its ID.
            GateUser createdUser = new GateUser();

            // The object type comes from the template; the cast throws InvalidCastException if
            // that type is not a VehicleTrackerApplication.
            VehicleTrackerApplication targetVtApp = (VehicleTrackerApplication)BOBase.CreateObject(vehicleTrackerAppTemplator.ObjectType);
            if (targetVtApp == null)
                throw new TemplateException("Could not create BOItem from the target application template object type.");
            // Loaded so that AddUser and FieldDictionaries, used in AssignDevice, work on the
            // target application.
            targetVtApp.LoadByID(iTargetApplicationId);

            // The user, its role membership and its tag ownership are written in one
            // AutoTransaction; an exception before Commit leaves the block without committing.
            using (AutoTransaction trans = new AutoTransaction())
            {
                createdUser.OriginalApplicationID = iTargetApplicationId;

                //Add UserTemplateID of Guid 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01 to the created user.
                createdUser.UserTemplateID = templator.ObjectID;

                //Add Username, Passwords and Visible Name to the user
                createdUser.Username = newUsername;
                // The password is copied only when the failed login has one; otherwise it is left
                // unset.
                if (failedLogin.Password != null)
                    createdUser.Password = failedLogin.Password;
                createdUser.Name = strName;
                createdUser.IsActivated = true;
                // The user is written before roles and tags are applied, since AddUser and the tag
                // writers below refer to it.
                createdUser.Update();

                // Collects the ObjectIDs of the roles the template names; these are later passed
                // to AddUser.
                List<int> lstRoleUserIDsToRemember = new List<int>();

                //Read the roles and tags of the device user template to configure the device user.
                if (deviceUserTemplateBag.Items != null)
                {

                    if (deviceUserTemplateBag.Items.ContainsKey("roles"))
                    {
                        UserTemplateItemBag item = deviceUserTemplateBag.Items["roles"];
                        // DefaultValue is cast to string[]; a null value becomes an empty array,
                        // so the loop just does nothing.
                        List<string> asLst = new List<string>((string[])item.DefaultValue != null ? (string[])item.DefaultValue : new string[0]);
                        foreach (string s in asLst)
                        {
                            // Each entry must be a Guid string; new Guid throws FormatException
                            // otherwise, which aborts the method before Commit.
                            Guid roleGUIDs = new Guid(s);
                            TemplateBag bag1 = templateManager.GetTemplateByGuid(roleGUIDs, vehicleTrackerAppTemplator.ID);
                            // Roles whose Guid is missing or deleted under the application
                            // template are skipped without any error.
                            if (bag1 != null && !bag1.Deleted)
                            {
                                lstRoleUserIDsToRemember.Add(bag1.ObjectID);
                            }
                        }

                    }
                    else
                    {
                        m_nlog.Error("No roles found in Device user template (Guid 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01)");
                    }

                    //Add user to the target app with the roles of the device user template
                    targetVtApp.AddUser(createdUser, lstRoleUserIDsToRemember);

                    LicenseManager licManager = new LicenseManager();
                    // The license check runs after the user is added but before Commit.
                    licManager.CheckValid();

                    if (deviceUserTemplateBag.Items.ContainsKey("tags"))
                    {
                        // add tag ownership to user
                        UserTemplateItemBag item = deviceUserTemplateBag.Items["tags"];
                        // Tag Guids are read with the same null-to-empty rule as the roles.
                        List<string> asTagLst = new List<string>((string[])item.DefaultValue != null ? (string[])item.DefaultValue : new string[0]);
                        foreach (string s in asTagLst)
                        {
                            Guid tags = new Guid(s);
                            TemplateBag bag1 = templateManager.GetTemplateByGuid(tags, vehicleTrackerAppTemplator.ID);
                            if (bag1 != null && !bag1.Deleted)
                            {
                                // The object type stored on the tag's template decides which class
                                // is created; it is cast to UserTagWriter.
                                UserTagWriter tag = (UserTagWriter)BOBase.CreateObject(bag1.ObjectType);
                                if (tag != null)
                                {
                                    tag.LoadByID(bag1.ObjectID);
                                    // Tag ownership is given by adding the new user's ID to the
                                    // tag's UserIDs and saving the tag.
                                    tag.UserIDs.Add(createdUser.ID);
                                    tag.Update();
                                }
                                else
                                {
                                    // A missing writer aborts the whole transaction, unlike a
                                    // missing tag template, which is simply skipped.
                                    throw new TemplateException(string.Format("BOItem could not create UserTagWriter object for template object type {0} and object ID {1}", bag1.ObjectType, bag1.ObjectID));
                                }
                            }
                        }
                    }
                    else
                    {
                        m_nlog.Error("No tags found in Device user template (Guid 1c6bee78-9a40-410f-ae47-1bd1aa4f5e01)");
                    }
                }
                else
                {
                    // With no items, the user is still committed, but it is never passed to
                    // AddUser and gets no tags.
                    m_nlog.Error("No items found in user template bag, can not assign roles or tags to user.");
                }

                // Commit happens before the device is added, so the device step below runs outside
                // this transaction.
                trans.Commit();
            }

            // assign device to new user

            try
            {
                // The device is created by a gateway command, so it cannot be part of the
                // transaction above and is undone by hand on failure.
                this.AssignDevice(createdUser, targetVtApp, iDeviceDefinitionId, failedLogin);
            }
            catch (Exception e)
            {
                // ID > 0 shows that the user was really written; the committed user is then
                // removed and the removal saved, and the original exception is rethrown.
                if (createdUser.ID > 0)
                {
                    createdUser.Remove();
                    createdUser.Update();
                }
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }

            // The failed logins are cleared only after the device exists, so a failed assignment
            // leaves them available to retry.
            unknownDeviceManager.RemoveFailedLoginsForUser(failedLogin);

            // clear cache with cached login session (AuthenticationManager)
            AuthenticationManager.Clear();

            // clear gateway cache
            try
            {
                // A failure to clear the gateway cache is only logged; the user and device already
                // exist by this point.
                this.SendCommandTrusted(new Cache(new AuthenticationManager(), ICacheAction.Clear, null));
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
            }

            // clear device's active session and push updated user
            try
            {
                // Pushing the updated user is best effort too; the method returns normally even if
                // this send fails.
                this.SendCommandTrusted(new WelmeRel.Online.Command.PushUpdatedUserCmdBuilder(createdUser.ID));
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
            }

        }

        /// <summary>
        /// Builds and sends the AddDevice gateway command for a user who has already been
        /// committed; called only from AssignDeviceToNewDeviceUserInApplication, whose catch
        /// removes the user if this throws.
        /// </summary>
        private void AssignDevice(GateUser user, VehicleTrackerApplication vtApp, int iDeviceDefinitionId, FailedLoginBag failedLogin)
        {
            if (user == null)
                throw new ArgumentNullException("user can not be null");
            if (failedLogin == null)
                throw new ArgumentNullException("failedLogin can not be null");

            FRCMD cmd = null;

            DeviceDefinitionReader bReader = new DeviceDefinitionReader();
            // The device definition gives the description, the ID and the default message mapper.
            DeviceDefinition bag = bReader.GetByID(iDeviceDefinitionId);
            if (bag == null)
            {
                throw new NotFoundException(String.Format("Device type with ID {0} not found", iDeviceDefinitionId));
            }

            // The failed login's domain decides the identifier: "imei" (any case) makes the
            // username the serial number, "msisdn" parses it as an MSISDN, and any other domain or
            // none leaves both empty.
            string strSerialNumber = null;
            MSISDN msisdn = MSISDN.Empty;
            if (failedLogin.Domain != null)
            {
                if (failedLogin.Domain.ToLower().Equals("imei"))
                {
                    strSerialNumber = failedLogin.Username;
                }
                else if (failedLogin.Domain.ToLower().Equals("msisdn"))
                {
                    // MSISDN.Parse is used, not TryParse, so a malformed number throws and the
                    // caller rolls back the user.
                    msisdn = MSISDN.Parse(failedLogin.Username);
                }
            }

            // Defaults to the definition's own mapper template.
            int iFieldDictionaryId = bag.DeviceMessageMapperTemplateID;

            // Find out if this application has a custom device message mapper.
            foreach (WelmeRel.Online.Message.DeviceDefinitionMapper map in vtApp.FieldDictionaries)
            {
                if (map.DeviceDefinitionId == iDeviceDefinitionId)
                {
                    iFieldDictionaryId = map.ID;
                    break;
                }
            }

            // The protocol comes from the failed login, so the new device keeps the protocol it
            // tried to log in with; the other optional fields are left empty or zero.
            cmd = new AddDeviceCmdBuilder(user.ID, bag.DisplayDescription, strSerialNumber, msisdn, null, null, 0, null, null, null, failedLogin.ProtocolStringID, 0, iFieldDictionaryId, bag.ID, 0, null);

            // The response is ignored; only an exception from the send signals failure.
            this.SendCommandTrusted(cmd);
        }

        #region PrivateHelperMethods
        /// <summary>
        /// Filters out failed logins with existing users and existing devices.
        /// </summary>
        /// <param name="lstFailedLogins"></param>
        private List<FailedLoginBag> m_filterExistingUsersAndDevices(List<FailedLoginBag> lstFailedLogins)
        {
            // A null input gives an empty list, not null.
            List<FailedLoginBag> lstReturnFailedLogins = new List<FailedLoginBag>();

            if (lstFailedLogins != null)
            {
                GateUserReader gateUserReader = new GateUserReader();

                // All users and all devices are read once before the loop, so each failed login is
                // checked in memory, not with a query of its own.
                List<GateUserBag> lstExistingUserBags = new List<GateUserBag>(gateUserReader.GetAllUsers());

                DeviceReader deviceReader = new DeviceReader();
                        List<DeviceBag> lstDeviceBags = new List<DeviceBag>(deviceReader.GetAll());

                foreach (FailedLoginBag failedLogin in lstFailedLogins)
                {
                    // Logins with no username are always dropped.
                    if (!string.IsNullOrEmpty(failedLogin.Username))
                    {
                        if (!string.IsNullOrEmpty(failedLogin.Domain))
                        {
                            // The domain is compared case-insensitively; only "imei" and "msisdn"
                            // are handled, and a login with any other domain is never added.
                            if (failedLogin.Domain.ToLower() == "imei")
                            {
                                // Kept only when no device has the same IMEI, ignoring case;
                                // username "ABC123" matches a device with IMEI "abc123" and is
                                // dropped.
                                if (
                                    !lstDeviceBags.Exists((d) =>
                                        !string.IsNullOrEmpty(d.IMEI)
                                        && d.IMEI.ToLower() == failedLogin.Username.ToLower()
                                        )
                                    )
                                {
                                    lstReturnFailedLogins.Add(failedLogin);
                                }

                            }
                            else if (failedLogin.Domain.ToLower() == "msisdn")
                            {
                                MSISDN? parsedMsisdn = default(MSISDN?);
                                // A username that does not parse as an MSISDN is dropped.
                                if (MSISDN.TryParse(failedLogin.Username, out parsedMsisdn))
                                {
                                    if (parsedMsisdn.HasValue)
                                    {
                                        // Kept only when no device has the same raw MSISDN value.
                                        if (
                                            !lstDeviceBags.Exists((d) =>
                                                d.MSISDN.Raw == parsedMsisdn.Value.Raw
                                                )
                                            )
                                        {
                                            lstReturnFailedLogins.Add(failedLogin);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a domain, the login is kept only if no user has exactly this
                            // username; the comparison here is case-sensitive, unlike the IMEI
                            // check.
                            if (!lstExistingUserBags.Exists((gu) => gu.Username == failedLogin.Username))
                            {
                                lstReturnFailedLogins.Add(failedLogin);
                            }
                        }
                    }
                }
            }

            return lstReturnFailedLogins;
        }

        /// <summary>
        /// Returns the failed login's username if it has no domain and both username and password are filled, otherwise null.
        /// </summary>
        /// <param name="failedLogin"></param>
        private string m_getRestrictedUsername(FailedLoginBag failedLogin)
        {
            // Returns null for a null login or when any condition fails; the caller then falls
            // back to its own username.
            string strRestrictedValue = null;
            if (failedLogin != null)
            {
                // For example, domain "", username "u1" and password "p" give "u1"; domain "imei",
                // or an empty password, gives null.
                if (string.IsNullOrEmpty(failedLogin.Domain) && !string.IsNullOrEmpty(failedLogin.Username)
                    && !string.IsNullOrEmpty(failedLogin.Password))
                {
                    strRestrictedValue = failedLogin.Username;
                }
            }
            return strRestrictedValue;
        }

        /// <summary>
        /// Sends a command to the Gateway with trust.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected GenericCmd SendCommandTrusted(FRCMD cmd)
        {
            // Rejects null before handing the command to the client trust.
            if (cmd == null)
                throw new ArgumentNullException("cmd can not be null");
            GenericCmd response;
            // Executes the command through the client trust and returns its response unchanged;
            // any exception from Execute goes to the caller.
            WelmeRelClientTrust.Execute(cmd, out response);
            return response;
        }

        #endregion
    }
}
