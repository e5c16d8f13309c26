using System;
using System.Collections.Generic;
using WelmeRel.Online;
using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Reflection;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using NLog;
using NetFwTypeLib;

namespace WelmeRel.FireWallControl
{
    /// <summary>
    /// Implementation class of the _FireWallCMD command.
    /// </summary>
    [Loadable(Installable = true)]
    public class FireWallControlCmdExe : WelmeRel.Online.Command.Outgoing.OutgoingSystemCmd
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        // Properties
        /// <summary>
        /// Gets the name of the command executed.
        /// </summary>
        public override string Name
        {
            get { return "_FireWallCMD"; }
        }

        /// <summary>
        /// Gets the namespace of the command.
        /// </summary>
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Gets if the command requires an acknowledgment.
        /// </summary>
        public override bool RequiresAck
        {
            get { return false; }
        }

        /// <summary>
        /// Gets when the command is to be executed.
        /// </summary>
        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.DoNotCare; }
        }

        #region Methods
        /// <summary>
        /// Checks to see if the command requires any special privileges.
        /// </summary>
        public override void Begin()
        {
            // Require _SiteAdminUILogin privileges.
            this.AssertApplicationPrivileges("_SiteAdminUILogin");
        }

        /// <summary>
        /// Used for rolling back the command if an error occurs.
        /// </summary>
        public override void Rollback()
        {
            // We don't have anything to rollback.            
        }


        /// <summary>
        /// Filled from repeated PortNr values in arrival order. It stays null when none arrive.
        /// </summary>
        protected List<int> PortNr
        {
            get;
            set;
        }

        protected string ApplicationName
        {
            get;
            set;
        }

        protected string ProtocolType
        {
            get;
            set;
        }

        protected string ProtocolAction
        {
            get;
            set;
        }

        protected bool CheckSupportsFirewallControl
        {
            get;
            set;
        }

        protected bool CheckProtocolAllowedOnPort
        {
            get;
            set;
        }

        /// <summary>
        /// Each FRVAL sets one field, and for a repeated name the last one wins. Unknown names and
        /// non-FRVAL sentences are ignored. A PortNr that is not an integer makes int.Parse throw.
        /// The two Check flags are set by the name alone, and their values are never read.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                if (frval.IsName("PortNr"))
                {
                    if (PortNr == null)
                        PortNr = new List<int>();
                    PortNr.Add(int.Parse(frval.Value));
                }
                else if (frval.IsName("ProtocolType"))
                    ProtocolType = frval.Value;                
                else if (frval.IsName("ProtocolAction"))
                    ProtocolAction = frval.Value;
                else if (frval.IsName("ApplicationName"))
                    ApplicationName = frval.Value;
                else if (frval.IsName("CheckSupportsFirewallControl"))
                    CheckSupportsFirewallControl = true;
                else if (frval.IsName("CheckProtocolAllowedOnPort"))
                    CheckProtocolAllowedOnPort = true;
            }
        }

        /// <summary>
        /// Executes the command when the command executor commits.
        /// </summary>
        public override void Commit()
        {

            // The order sets precedence: a support check beats a port check, and either one means
            // no ports are changed, even if ports were sent.
            if (CheckSupportsFirewallControl)
                m_execCheckFireWallControlSupported();
            else if (CheckProtocolAllowedOnPort)
                m_execCheckProtocolAllowedOnPort();
            else
                m_execControlPorts();
                     
            // Reached only when the chosen action returns. Every failure path throws
            // QueueFatalError before this line.
            base.Commit();
        }

        /// <summary>
        /// Create an ACK to send back to the client.
        /// </summary>
        public override void CommitAsync()
        {
            // Send a acknowledgement to the client if the NmeaConnection is not null.
            if (this.NmeaConnection != null)
            {
                // The username, command name and queue item ID let the client match this ack to
                // its request.
                FRRET frRet = new FRRET(
                    this.NmeaConnection.GateUser.Username,
                    this.FRCMD.Command,
                    this.CmdQueueItemID.ToString());

                this.NmeaConnection.WelmeRelToProtocol(frRet);
            }
        }


        #endregion

        #region Private FireWallControl functions

        /// <summary>
        /// True when the manager can be created and read. Whether the firewall is on plays no part.
        /// </summary>
        private bool m_supportsFirewallControl()
        {
            bool rtnStatus = true;
            try
            {
                Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);
                bool fwEnabled = fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
            }
            catch
            {
                rtnStatus = false;
            }
            return rtnStatus;
        }

        /// <summary>
        /// Returns false both when the firewall is off and when it cannot be reached, and callers
        /// cannot tell these apart.
        /// </summary>
        private bool m_checkFireWallEnabled()
        {
            bool fwEnabled = false;

            try
            {
                Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

                fwEnabled = fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
            }
            catch
            {
                //Not possible to communicate with Windows FireWall
            }
            return fwEnabled;
        }

        private void m_setFireWallStatus(int iApplicationID, bool enable)
        {
            try
            {
                Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

                fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled = enable;
            }                        
            catch (Exception ex)
            {
                // The progress is set to Failed before throwing, so the queue shows the failed
                // state.
                m_UpdateProgress(1, 1, "Failed", "Failed");
                throw new QueueFatalError("Failed to set firewall status using HNetCfg.FwMgr", ex);
            }
        }

        private void m_execControlPorts()
        {
            // Both values are checked before any COM call, so an invalid command leaves the
            // firewall untouched. The comparison is case-sensitive, so "TCP" is rejected.
            if (string.IsNullOrEmpty(ProtocolType) || (ProtocolType != "tcp" && ProtocolType != "udp"))
            {
                m_UpdateProgress(1, 1, "Control ports", "Failed");
                throw new QueueFatalError("ProtocolType must be tcp or udp", new ArgumentException("ProtocolType must be tcp or udp"));
            }

            if (string.IsNullOrEmpty(ProtocolAction) || (ProtocolAction != "allow" && ProtocolAction != "disallow"))
            {
                m_UpdateProgress(1, 1, "Control ports", "Failed");
                throw new QueueFatalError("ProtocolAction must be allow or disallow", new ArgumentException("ProtocolAction must be allow or disallow"));
            }

            // Declared outside the try so the catch can log the port being handled when the error
            // occurred.
            NetFwTypeLib.INetFwOpenPort newOrExistingPort = null;            
            try
            {                
                Type typeFPO = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");                
                Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);
                NetFwTypeLib.INetFwOpenPorts fwPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

                // One step per port plus a final step. With three ports, progress goes 1/4, 2/4,
                // 3/4, then 4/4 "Completed". With no PortNr values this throws inside the try and
                // is reported as Failed.
                int iStepMax = PortNr.Count + 1;
                int iPortnumber = 0;
                while (iPortnumber < PortNr.Count)
                {
                    m_UpdateProgress(iPortnumber + 1, iStepMax, "Control ports", null);
                    bool portEnabled = true;
                    NetFwTypeLib.NET_FW_IP_PROTOCOL_ netFqIPProtocol = ((ProtocolType == "udp") ? NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP : NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
                    bool addPort = true;
                    newOrExistingPort = null;
            
                    // An entry is matched by port and protocol, and only the first match is used.
                    // An existing entry is edited in place, because Add is called only for newly
                    // created objects.
                    foreach (NetFwTypeLib.INetFwOpenPort fwPort in fwPorts)
                    {
                        if (fwPort.Port == PortNr[iPortnumber] && fwPort.Protocol == netFqIPProtocol)
                        {
                            newOrExistingPort = fwPort;
                            addPort = false;
                            break;
                        }
                    }

                    if (newOrExistingPort == null)
                    {
                        newOrExistingPort = (NetFwTypeLib.INetFwOpenPort)Activator.CreateInstance(typeFPO);
                    }

                    // "disallow" disables the entry but keeps it, so a later "allow" re-enables
                    // the same entry.
                    if(ProtocolAction == "disallow")                                                
                        portEnabled = false;
                    
                    newOrExistingPort.Protocol = netFqIPProtocol;
                    newOrExistingPort.Port = PortNr[iPortnumber];
                    // The name is overwritten on existing entries too.
                    newOrExistingPort.Name = this.ApplicationName;
                    newOrExistingPort.Enabled = portEnabled;

                    if (addPort)
                    {
                        fwPorts.Add(newOrExistingPort);
                    }
                    iPortnumber++;
                }
                m_UpdateProgress(iStepMax, iStepMax, "Control ports", "Completed");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);

                // This can still be null if the failure came before any port was looked up.
                // m_logPortInfo skips null.
                m_logPortInfo(newOrExistingPort);

                // Update progress before error occures.
                m_UpdateProgress(1, 1, "Control ports", "Failed");

                throw new QueueFatalError("Failed to control firewall port", ex);            
            }
        }

        private void m_logPortInfo(NetFwTypeLib.INetFwOpenPort port)
        {
            if (port != null)
            {
                m_nlog.Error("Error adding port for protocol {0}, port {1}, name {2}, enabled {3}", Enum.GetName(typeof(NetFwTypeLib.NET_FW_IP_PROTOCOL_), port.Protocol), port.Port, port.Name, port.Enabled);
            }
        }

        private void m_execCheckProtocolAllowedOnPort()
        {
            bool portAllowed = false;
            try
            {
                // The single-port rule is enforced here. This exception is caught below and
                // wrapped again.
                if (PortNr != null && PortNr.Count != 1)
                {
                    m_UpdateProgress(1, 1, "Check protocol allowed on port", "Failed");
                    throw new QueueFatalError("PortAllowsTransportCheck can only check a single port and protocol type.");
                }

                // When the firewall is off or unreachable, the result is "false" without reading
                // any ports.
                bool fwEnabled = m_checkFireWallEnabled();
                if (fwEnabled)
                {

                    int portNumber = PortNr[0];

                    Type typeFPO = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
                    Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                    NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);
                    NetFwTypeLib.INetFwOpenPorts fwPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

                    m_UpdateProgress(1, 2, "Check protocol allowed on port", null);

                    // ProtocolType is not validated on this path, so any value other than "udp" is
                    // treated as TCP.
                    NetFwTypeLib.NET_FW_IP_PROTOCOL_ netFqIPProtocol = ((ProtocolType == "udp") ? NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP : NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
                    foreach (NetFwTypeLib.INetFwOpenPort fwPort in fwPorts)
                    {
                        // The entry must also be enabled, so a port disabled by "disallow" counts
                        // as not allowed.
                        if (fwPort.Port == portNumber && fwPort.Protocol == netFqIPProtocol && fwPort.Enabled)
                        {
                            portAllowed = true;
                            break;
                        }
                    }
                }

                // The answer is sent as the custom state "true" or "false" at step 2/2.
                m_UpdateProgress(2, 2, "Check protocol allowed on port", portAllowed ? "true" : "false");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                
                // Update progress before error occures.
                m_UpdateProgress(1, 1, "Check protocol allowed on port", "Failed");

                throw new QueueFatalError("Failed to check protocol allowed on port", ex);            
            }
        }


        private void m_execCheckFireWallControlSupported()
        {
            try
            {
                bool fwControlSupported = m_supportsFirewallControl();        
                bool fwEnabled = m_checkFireWallEnabled();

                // Reported as "true" only when the firewall is both controllable and enabled.
                m_UpdateProgress(1, 1, "Check firewall control supported", fwControlSupported && fwEnabled ? "true" : "false");

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);

                // Update progress before error occures.
                m_UpdateProgress(1, 1, "Check firewall control supported", "Failed");

                throw new QueueFatalError("Error checking if Firewall can be controlled");
            }
        }

        #endregion
        #region Update progress

        /// <summary>
        /// Logs the current step, updates the command progress and flushes it.
        /// </summary>
        private void m_UpdateProgress(int iStepCurrent, int iStepMax, string strStepDesc, string strCustomState)
        {
            m_nlog.Info(strStepDesc + " (" + iStepCurrent + "/" + iStepMax + ")");
            // The flush sends each update at once instead of leaving it to a later send.
            this.UpdateProgress(iStepCurrent, iStepMax, strStepDesc, strCustomState);
            // Force send of the progress when UpdateProgress has changed.
            this.DoFlushProgress();
        }

        #endregion
    } //--- End of FireWallControlCmdExe class ---//
}
