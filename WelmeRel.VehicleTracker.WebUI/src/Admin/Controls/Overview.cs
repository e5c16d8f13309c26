/*
 * Builds a user overview page from plugins. It finds every loadable type derived from
 * OverviewProvider, creates each one and sorts them by LoadOrder. It then loads the user control
 * of each provider the current session may access into placeholderOverviews. Access is checked
 * first, against the _ReadUserOverview privilege and the userId from the query string. A provider
 * or control that fails to load is logged and skipped so the other overviews still render. Any
 * unhandled page error is logged and its message is written to the response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WelmeRel.WebControls;
using Privitix.Reflection;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Web.UI;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class Overview : PageBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected PlaceHolder placeholderOverviews;

        /// <summary>
        /// This page will load the custom overviews
        /// to show all providers that has been loaded.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any plugin is created, so an unauthorized request throws
            // AuthorizationException without loading providers.
            checkPrivilege();

            TypeCollection typeCollection = new TypeCollection();

            typeCollection.LoadByBaseType(typeof(WelmeRel.WebControls.Overview.OverviewProvider));
            List<WelmeRel.WebControls.Overview.OverviewProvider> providers = new List<WelmeRel.WebControls.Overview.OverviewProvider>();

            // Find the plugins
            foreach (LoadableType loadableType in typeCollection)
            {
                try {
                    // A null result passes the cast and is filtered out by the check below. An
                    // object of another type throws InvalidCastException, which is logged.
                    Privitix.Reflection.ILoadable obj = Privitix.Reflection.TypeManager.Load(loadableType, false);
                    WelmeRel.WebControls.Overview.OverviewProvider provider = (WelmeRel.WebControls.Overview.OverviewProvider)obj;
                    
                    if (provider != null)
                    {
                        providers.Add(provider);
                    }
                }
                catch (Exception err)
                {
                    m_nlog.Error("Error when trying to load the overview type"); 
                    m_nlog.ErrorException(err.GetType().ToString(), err );
                }
            }

            // Sorts ascending by LoadOrder; for example, orders 3, 1, 2 render as 1, 2, 3.
            // List.Sort is not stable, so providers with equal orders may appear in either order.
            providers.Sort(
                delegate(WelmeRel.WebControls.Overview.OverviewProvider a, WelmeRel.WebControls.Overview.OverviewProvider b)
                {
                    return a.LoadOrder.CompareTo(b.LoadOrder);
                }
                );

            // Add the providers to the control.
            foreach(WelmeRel.WebControls.Overview.OverviewProvider provider in providers)
            {
                try {
                    // HasAccess filters per session. LoadControl resolves VirtualASCXFilePath, and
                    // the cast throws if the control is not a UserControl; that case is logged and
                    // the provider is skipped.
                    if( provider.HasAccess(this.WebContext.Session)){
                        UserControl ctrl = (UserControl)this.LoadControl(provider.VirtualASCXFilePath);
                        placeholderOverviews.Controls.Add(ctrl);                        
                    }
                }
                catch (Exception err)
                {
                    m_nlog.Error("Error when trying to load the overview control"); 
                    m_nlog.ErrorException(err.GetType().ToString(), err );
                }
            }
        }

        /// <summary>
        /// Logs the last server error with its stack trace and writes its message to the response.
        /// It then clears the error so ASP.NET does not show its default error page.
        /// </summary>
        protected override void Page_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError();

            m_nlog.ErrorException(exc.GetType().FullName, exc);
            m_nlog.Error("Unhandled error In {0}. Message {1}", Page, exc.Message);
            m_nlog.Error("{0}", exc.StackTrace);

            Response.Write("Error: " + exc.Message);

            Server.ClearError();
        }

        /// <summary>
        /// Both checks must pass: the application privilege, and user-level access to the requested
        /// UserID. Failing either throws AuthorizationException with a predefined language key.
        /// </summary>
        protected void checkPrivilege()
        {
            // Check rights to access this information

            if (!this.WebContext.Session.CheckApplicationPrivilege("_ReadUserOverview") || !this.WebContext.Session.CheckUserLevelAccess(this.UserID)) {
                throw new AuthorizationException("You have insufficient rights to perform this operation (_ReadUserOverview) or (_ReadData)", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
        }

        /// <summary>
        /// The UserID requested.
        /// </summary>
        protected int UserID
        {
            get
            {
                // Parsed on each access. A missing userId makes int.Parse throw
                // ArgumentNullException, and a non-numeric one throws FormatException.
                return int.Parse(Request.QueryString["userId"]);
            }
        }
    }
}
