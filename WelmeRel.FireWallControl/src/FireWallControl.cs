using System;

namespace WelmeRel.FireWallControl
{
    /// <summary>
    /// Stand-alone helpers over the Windows Firewall COM manager. Each method creates its own
    /// manager instance, so no state is kept between calls.
    /// </summary>
    public class FireWallControl
    {
        /// <summary>
        /// Returns true only when the manager can be created and the current profile read. Any
        /// failure gives false instead of an exception.
        /// </summary>
        public bool SupportsFirewallControl(int iApplicationID)
        {            
            bool rtnStatus = false;            
            try
            {
                // With throwOnError false, an unregistered ProgID yields null, and
                // CreateInstance(null) then throws, which the catch turns into false.
                Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);                
                NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);                                
                // The value is only a probe and is discarded. Success of the read is what counts.
                bool fwEnabled = fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
                                             
                rtnStatus = true;
            }
            catch
            {                
                rtnStatus = false;
            }
            return rtnStatus;
        }

        public void CheckFireWallStatus(int iApplicationID)
        {
            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

            bool fwEnabled = fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
        }
        public void SetFireWallStatus(int iApplicationID, bool enable)
        {
            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

            // Only the current profile is changed. The value is read back but not used.
            fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled = enable;
            bool fwEnabled = fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;
            
        }

        public void GetAuthorizedPorts(int iApplicationID)
        {
            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

            NetFwTypeLib.INetFwOpenPorts fwPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;

            foreach (NetFwTypeLib.INetFwOpenPort fwPort in fwPorts)
            {

            }
        }
        public void OpenGlobalPort(int iApplicationID, int iPortNr, string strApplicationName)
        {
            Type typeFPO = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
            NetFwTypeLib.INetFwOpenPort fwPort = (NetFwTypeLib.INetFwOpenPort)Activator.CreateInstance(typeFPO);

            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

            NetFwTypeLib.INetFwOpenPorts fwPorts = fwMgr.LocalPolicy.CurrentProfile.GloballyOpenPorts;
            
            fwPort.Port = iPortNr;
            fwPort.Name = strApplicationName;
            fwPort.Enabled = true;

            fwPorts.Add(fwPort);
        }
        /// <summary>
        /// Adds an executable by path to the current profile's authorized applications, enabled at
        /// once.
        /// </summary>
        public void AuthorizeApplication(int iApplicationID, string strApplicationName, string strExePath)
        {
            Type typeFAA = Type.GetTypeFromProgID("HNetCfg.FWAuthorizedApplication");
            NetFwTypeLib.INetFwAuthorizedApplication fwApplication = (NetFwTypeLib.INetFwAuthorizedApplication)Activator.CreateInstance(typeFAA);

            fwApplication.Name = strApplicationName;
            fwApplication.ProcessImageFileName = strExePath;
            fwApplication.Enabled = true;

            Type typeFwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr fwMgr = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(typeFwMgr);

            NetFwTypeLib.INetFwAuthorizedApplications authApps = fwMgr.LocalPolicy.CurrentProfile.AuthorizedApplications;

            authApps.Add(fwApplication);
        }
    }    
}
