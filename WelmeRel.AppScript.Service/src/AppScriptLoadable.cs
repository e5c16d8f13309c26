using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.DAO;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Scripting.DAO;
using Privitix.Directory.Security;
using NLog;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.WebServiceScript;

namespace WelmeRel.AppScript.Service
{
    /// <summary>
    /// Loadable that performs all upgrades from previous versions of the AppScript module.
    /// </summary>
    [Loadable(Installable = true, Description="Performs AppScript-related upgrades")]
    public class AppScriptLoadable : ILoadable
    {
    #region Static members
        static private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
    #endregion

    #region ILoadable Members
        /// <summary>
        /// Nothing is done on a normal load. All work happens in Install or Upgrade.
        /// </summary>
        public void Load(LoadableType loadableType)
        {
        }

        public void Install(LoadableType loadableType)
        {
            ExecuteUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
        }

        public void Upgrade(LoadableType loadableType)
        {
            ExecuteUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
        }

        public List<Type> Dependencies
        {
            // No dependencies are declared, and a new empty list is returned on each access.
            get { return new List<Type>(); }
        }
    #endregion

    #region Upgrades
        /// <summary>
        /// Performs all upgrade actions from specified version (exclusive) to specified version (inclusive). 
        /// Any action can be skipped if it's not affected by the version change.
        /// </summary>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        protected void ExecuteUpgrade(Version oldVersion, Version newVersion)
        {
            // Commit is reached only if every step completes without throwing.
            using (AutoTransaction t = new AutoTransaction())
            {
                    if (oldVersion <= new Version("4.0.0.3812"))
                        FixRunAsUserID();
            

                t.Commit();
            }
        }

        protected void FixRunAsUserID()
        {
            // The step runs as SystemUser, so reading and updating every application's data is not
            // limited by the caller's rights.
            using (AuthenticationManager.SwitchUser(new SystemUser()))
            {
                ApplicationReader ar = new ApplicationReader();
                List<ApplicationBag> apps = new List<ApplicationBag>(ar.GetByBOType("WelmeRel.VehicleTracker.VehicleTrackerApplication"));
                foreach (ApplicationBag app in apps)
                {

                    AppScriptReader asreader = new AppScriptReader();
                    List<ScriptAppBag> scriptApps = new List<ScriptAppBag>(asreader.GetScriptAppsByApplication(app.ID));
                    foreach (ScriptAppBag scriptApp in scriptApps)
                    {
                        // Find first user from any of the click scripts - this should be OK, since all scripts are included in the app
                        // (need an admin user)

                        int iAnyUserID = 0;
                        foreach (ClickScriptBag csb in asreader.GetClickScriptsByApplicationAndScriptApp(app.ID, scriptApp.ID))
                        {
                            try
                            {
                                // This reads the user who holds an editor context for the click
                                // script (script_type 8). If the lookup throws, for example
                                // because a null result cannot be cast to int, the exception is
                                // swallowed and the next click script is tried. The loop stops at
                                // the first success.
                                iAnyUserID = (int)(new ScriptAppDAOSQL().ExecuteScalar(
                                @"SELECT user_id FROM script_editor_context WHERE script_type=8 AND id_within_type=" + csb.ID));
                                break;
                            }
                            catch { }
                        }
                        if (iAnyUserID == 0)
                        {
                            try
                            {
                                WebServiceScriptReader wssreader = new WebServiceScriptReader();
                                // The try block wraps the whole loop, so an exception on the first
                                // web service script ends the search. Only the first script is
                                // effectively tried.
                                foreach (WebServiceScriptBag wss in wssreader.GetByApplicationAndScriptApp(app.ID, scriptApp.ID))
                                {
                                    iAnyUserID = (int)(new ScriptAppDAOSQL().ExecuteScalar(
                                    @"SELECT user_id FROM script_editor_context WHERE script_type=16 AND id_within_type=" + wss.ID));
                                    break;
                                }
                            }
                            catch { }
                        }

                        ScriptApp sa = new ScriptApp();
                        sa.LoadByID(scriptApp.ID);
                        RoleManager rm = new RoleManager(app.ID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                        // A user was found, so the app gets every role that user holds in this
                        // application.
                        if (iAnyUserID > 0)
                        {
                            sa.RoleIDs = new List<RoleTag>(rm.GetRolesByUser(iAnyUserID)).ConvertAll<int>(delegate(RoleTag x) { return x.ID; }).ToArray();
                        }
                        else
                        {
                            // No user was found, so the app falls back to the application's
                            // "_Administrator" role alone.
                            sa.RoleIDs = new int[] { rm.GetRoleByName("_Administrator").ID };
                        }
                        sa.Update();

                        // Templates are refreshed after the role update, first for the app and
                        // then for each of its click scripts.
                        sa.UpdateTemplate();
                        foreach (ClickScriptBag csb in asreader.GetClickScriptsByApplicationAndScriptApp(app.ID, sa.ID))
                        {
                            ClickScript cs = ClickScript.Create(csb.ID, app.ID);
                            cs.UpdateTemplate();
                        }
                    }
                }
            }
        }
        #endregion

    }
}
