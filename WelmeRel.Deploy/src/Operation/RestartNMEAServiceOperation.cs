/*
 * Restarts the NMEA service through a remote restarter listener as a deploy step whose completion
 * is reported later, not when Execute returns. Install subscribes the operation to the "Started"
 * event of the NMEA service application singleton. Execute parses the listener port, builds a
 * restart command for the fixed service name and sends it to the SysMonitor server, wrapping any
 * failure in a DeployOperationException. Because FinishedWhenExecuted is false, the step stays
 * open until OnEvent receives a "Started" notification and calls SendDeployOperationFinished with
 * this operation's Name.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using Privitix.Localization;
using Privitix.Reflection;
using WelmeRel.Online;
using Privitix.Web;
using Privitix.Web.UI.Plugin;
using Privitix.Web.Script.Plugin;

using Privitix.ObjectEvent;
using Privitix.Restarter.Client;

namespace WelmeRel.Deploy.Operation
{
    [Loadable(Installable = true)]
    public class RestartNMEAServiceOperation : DeployOperation, ISubscriber
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "RestartNMEAService"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute RestartNMEAService");

            // Only these two parameters are required. NMEAServiceIP is optional, and a null value
            // from GetValue selects the client constructor that takes no address below.
            ValidateParameterNotMissing(lstParameters, new string[] { "SysMonitorServerName", "RestarterListenerPort"});

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            string strStepIndex = GetValue(lstParameters, "StepIndex");

            string strSysMonitorServerName = GetValue(lstParameters, "SysMonitorServerName");
            string strRestarterListenerPort = GetValue(lstParameters, "RestarterListenerPort");
            string strServicename = "Privitix NMEA Service";
            string strNMEAServiceIP = GetValue(lstParameters, "NMEAServiceIP");

            try
            {
                // Parsing happens inside the try, so a non-numeric or out-of-range port is
                // reported as a DeployOperationException, the same as a failed send.
                int iRestarterListenerPort = Int32.Parse(strRestarterListenerPort);

                RestarterCommand localRestarterCommand = new RestarterCommand(RestarterAction.Restart,
                                 RestarterTarget.Service, strServicename, null);

                RestarterClient restarterClient = null;
                // Both branches pass the same 120000 value. Only whether NMEAServiceIP is present
                // decides if an address is given to the client.
                if (strNMEAServiceIP != null)
                {
                    restarterClient = new RestarterClient(120000, strNMEAServiceIP);
                }
                else
                {
                     restarterClient = new RestarterClient(120000);
                }
                
               
                RestarterResponse restarterResponse = restarterClient.SendCommand(localRestarterCommand, strSysMonitorServerName, iRestarterListenerPort);
                // Enum.GetName returns null for a status value that RestarterStatus does not
                // define, so such a status shows as empty in the log line below.
                string strRestarterResponseStatus = System.Enum.GetName(typeof(RestarterStatus), restarterResponse.Status);

                m_nlog.Info("A restarter command was sent to Privitix.SysMonitor.Service (server:" + strSysMonitorServerName + " port:" + strRestarterListenerPort + ") to restart the service " + strServicename + 
                    ". Response status was " + strRestarterResponseStatus);
            }
            catch(Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strMsg = string.Format("Error sending restarter command to Privitix.SysMonitor.Service at server {0} port {1} to restart service {2}. Message:{3}",
                    strSysMonitorServerName, strRestarterListenerPort, strServicename, e.Message);
                m_nlog.Error(strMsg);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_RESTARTSERVICE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }

        /// <summary>
        /// This is false because the restart has only been requested when Execute returns. The
        /// finished signal comes from OnEvent once the service reports "Started".
        /// </summary>
        public override bool FinishedWhenExecuted
        {
            get { return false; }
        }

        public override bool StopsNMEAService
        {
            get { return true; }
        }

        /// <summary>
        /// Subscribes this instance to the singleton's "Started" operation so that OnEvent runs
        /// after the service comes up. Without this subscription, nothing in this class reports the
        /// step finished.
        /// </summary>
        public override void Install(LoadableType loadableType)
        {
            ObjectEventManager objectEventManager = new ObjectEventManager();
            objectEventManager.Subscribe(NmeaServiceApplication.GetNmeaServiceApplicationSingleton(), this, "Started");
        }

        #endregion


        #region ISubscriber Members

        public int ID
        {
            // The ID is derived from Name, so every instance of this operation returns the same
            // ID.
            get { return this.Name.GetHashCode(); }
        }

        public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
        {
            
            // Only a GateApplication sender together with the "Started" operation triggers the
            // finished signal. Every other event is ignored.
            if (sender is GateApplication && strOperation.Equals("Started"))
            {
                try
                {
                    // Signal to server that we are finished restarting NMEA Service
                    DeployOperationExecuter.SendDeployOperationFinished(this.Name);
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(e.GetType().ToString(), e);
                    string strMsg = string.Format("Error sending device installer state Finished RestartNMEAService. Message:{0}", e.Message);
                    m_nlog.Error(strMsg);
                    // A failure to send the finished signal is rethrown to whatever raised the
                    // event, wrapped with its own predefined key.
                    throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SEND_OPERATIONFINISHED_RESTARTNMEASERVICE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
                }
            }
        }


        #endregion
    }
}
