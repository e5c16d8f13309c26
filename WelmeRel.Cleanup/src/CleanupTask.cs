/*
 * A scheduled job that sends a cleanup command to the server for every provider whose effective
 * period reaches PeriodHelper.MinAllowed. It runs for each vehicle-tracker application first and
 * then for the site (ID 0). It first opens a DAO round trip and a system-user session, then looks
 * up the "_BACKGROUND" device owned by the command user, which commands are routed to. Provider
 * types are resolved into dependency install order once and reused for every application. Errors
 * are logged, not rethrown, and the finally block ends the session and the round trip.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Scheduling;
using WelmeRel.Cleanup.Command;
using WelmeRel.Cleanup.Providers;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using Exception = System.Exception;

namespace WelmeRel.Cleanup
{
    public class CleanupTask : IScheduledTask
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public void Execute(ITaskExecutionContext context)
        {
            try
            {
                DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);

                SystemUser sysUser = new SystemUser();
                AuthenticationManager authMgr = new AuthenticationManager();
                // A session must exist before m_CmdToServer sets
                // Session.CurrentSession.ApplicationID.
                authMgr.CreateSession(sysUser, "void");

                WelmeRel.Online.GateUser cmdUser = new WelmeRel.Online.GateUser();
                cmdUser.LoadByUsername(User.CMD_USERNAME);

                Device devDeleter = new Device();
                devDeleter.LoadByNameAndOwner("_BACKGROUND", cmdUser);

                List<LoadableType> lstTypeInfo = m_GetProviders();
                ApplicationReader appReader = new ApplicationReader();
                foreach (ApplicationBag appBag in new List<ApplicationBag>(appReader.GetAll(0, -1)))
                {
                    Application app = new Application();
                    app.LoadByID(appBag.ID);

                    if (String.Compare(app.BOType, "WelmeRel.VehicleTracker.VehicleTrackerApplication",
                        StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        m_ExecuteProviders(sysUser, devDeleter, lstTypeInfo, appBag.ID);
                    }
                }

                // The site pass runs last, with application ID 0.
                m_ExecuteProviders(sysUser, devDeleter, lstTypeInfo, 0);
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.Message, exc);
            }
            finally
            {
                Session.EndSessionRoundTrip();
                DAOFactory.EndRoundTrip("CleanupTask");
            }
        }

        private List<LoadableType> m_GetProviders()
        {
            TypeCollection col = new TypeCollection();
            col.LoadByBaseType(typeof(CleanupProvider));

            List<LoadableType> lstLoadableType = new List<LoadableType>();
            foreach (LoadableType typeInfo in col)
            {
                lstLoadableType.Add(typeInfo);
            }

            // Providers run in dependency install order, not by name as in the settings page.
            List<LoadableType> lstLT = DependencyResolver.ResolveInstallOrder(lstLoadableType);

            return lstLT;
        }

        private void m_ExecuteProviders(WelmeRel.Online.GateUser guSender, Device devDeleter, List<LoadableType> lstTypeInfo, int iApplicationID)
        {
            foreach (LoadableType typeInfo in lstTypeInfo)
            {
                // A fresh instance is created for each application so that it loads that
                // application's own stored row and site-period cache.
                CleanupProvider prov = (CleanupProvider)TypeManager.Load(typeInfo, false);
                prov.Load(typeInfo.ID, iApplicationID);

                // For an application without its own period, Period falls back to the site period.
                // Providers whose effective period compares below MinAllowed send nothing.
                if (prov.Period.CompareTo(PeriodHelper.MinAllowed) >= 0)
                {
                    // Providers that are not site-only run for each application, and site-only
                    // providers run only in the site pass. So the site row of a provider that is
                    // not site-only serves only as a fallback period.
                    if ((iApplicationID > 0 && !prov.SiteOnly)
                        || (iApplicationID == 0 && prov.SiteOnly))
                    {
                        m_CmdToServer(guSender, devDeleter, iApplicationID, typeInfo.ID, prov.Name, prov.Period);
                    }
                }
            }
        }

        private void m_CmdToServer(WelmeRel.Online.GateUser guSender, Device devDeleter,
            int iApplicationID, int iTypeID, string strName, PeriodHelper period)
        {
            // The session's application ID is set before each command is built and sent.
            Session.CurrentSession.ApplicationID = iApplicationID;

            // The command is routed over tcp to the background device and carries the application
            // ID, type ID, name and period.
            CleanupCmdBuilder cmd = new CleanupCmdBuilder(new Privitix.Nmea.ROUTE("device", 
                devDeleter.ID.ToString(), "tcp"), iApplicationID, iTypeID, strName, period);

            WelmeRelClientDirect client = new WelmeRelClientDirect();
            client.Connect(guSender);
            client.CmdToServer(cmd);
            client.Disconnect();
        }
    }
}
