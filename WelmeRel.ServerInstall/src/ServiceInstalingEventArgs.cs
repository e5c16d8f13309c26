/*
 * Carries a service and an outcome flag to InstallStep's service events. The flag is true on
 * events raised before an action and holds the action's result on events raised after it.
 */
using System;

namespace WelmeRel.ServerInstall
{
    public class ServiceInstalingEventArgs : EventArgs
    {
        #region Variables
        PrivitixServices m_fService;
        /// <summary>
        /// Set from the constructor's bExitStatus argument.
        /// </summary>
        bool m_bStatus;
        #endregion

        public ServiceInstalingEventArgs(PrivitixServices service, bool bExitStatus)
        {

            m_fService = service;
            m_bStatus = bExitStatus;
        }

        public PrivitixServices Service
        {
            get { return m_fService; }
            set { m_fService = value; }
        }

        public bool ExitStatus
        {
            get { return m_bStatus; }
            set { m_bStatus = value; }
        }
    }
}
