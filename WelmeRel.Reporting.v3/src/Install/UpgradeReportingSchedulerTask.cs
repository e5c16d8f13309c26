/*
 * Runs as a scheduled task that sends a reporting upgrade command to the server. It opens a DAO
 * round trip and a system-user session, reads FromVersion and ToVersion from the task description,
 * and sends the command over a direct client connection. The finally block ends the session and
 * round trip, and any exception is logged, not rethrown.
 */
using System;
using Privitix.DAO;
using Privitix.Directory;

using Privitix.Nmea;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using NLog;
namespace WelmeRel.Reporting.v3.Install
{
    public class UpgradeReportingSchedulerTask : IScheduledTask
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        public void Execute(ITaskExecutionContext context)
        {
            try
            {
                try
                {
                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);
                    SystemUser user = new SystemUser();
                    AuthenticationManager manager = new AuthenticationManager();
                    manager.CreateSession(user, "void");


                    // Get parameters from task description

                    string strFromVersion = ((GenericParameter)context.TaskDescription.GetParameter("FromVersion")).Value as string;
                    string strToVersion = ((GenericParameter)context.TaskDescription.GetParameter("ToVersion")).Value as string;

                    WelmeRelClientDirect c = new WelmeRelClientDirect();
                    c.Connect(user);
                    c.CmdToServer(new UpgradeReportingCmdBuilder(strFromVersion, strToVersion));
                    c.Disconnect();
                }
                finally
                {
                    // The session ends before the round trip, the reverse of the order they were
                    // opened in.
                    Session.EndSessionRoundTrip();
                    DAOFactory.EndRoundTrip("Upgrade_Reporting");
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    m_nlog.ErrorException(ex.ToString(), ex);
                }
            }
        }
    }
}
