/*
 * Serves as the shared base for site admin pages. It builds each user's tab layout from Layout.xml
 * plus plugin layouts, keeps it in a static per-user cache under one lock, and gives each request
 * a clone with client-address restrictions applied. The lookup helpers walk that layout to find
 * tabs and content by title, and LoadContent turns an encoded path into a control.
 * ReloadPrivilegesAndLayout re-authenticates the session, drops the cached layouts of listed users
 * and rebuilds the current user's layout. The control functions send start, stop and status
 * commands to the NMEA service through a restarter client, or run a command over a client
 * connection.
 */
using System;
using Privitix.Threading;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Web.UI;
using Privitix.Web.UI.Access;

using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Security;
using System.Threading;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Restarter.Client;
using NLog;

using WelmeRel.Client;
using WelmeRel.SiteAdmin.WebUI.Controls;
using WelmeRel.Online.Configuration;
using Jayrock.JsonRpc;

namespace WelmeRel.SiteAdmin.WebUI
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class SiteAdminPage : PageBase, ITabLayoutPage
    {
        /// <summary>
        /// Fallback passed to the settings lookup in UseCompressedScripts when the site settings
        /// give no value.
        /// </summary>
        bool m_bDefaultScriptCompression = true;
        /// <summary>
        /// Stays null until UseCompressedScripts is first read, then holds the setting for the rest
        /// of this page instance.
        /// </summary>
        bool? m_bUseCompressedScripts;

        /// <summary>
        /// 
        /// </summary>
        protected SiteAdminPage()
        {
        }

        #region ITabLayoutPage Members

        /// <summary>
        /// Naviagte to new tab and content
        /// </summary>
        /// <param name="iTabInx">New tab index</param>
        /// <param name="iPageInx">Content index</param>
        /// <param name="args">Arguments to the new content</param>
        public abstract void NavigateTo(int iTabInx, int iPageInx, NameValueCollection args);

        /// <summary>
        /// Static, so one cache, keyed by user ID, is shared by every page in the application
        /// domain; all reads and writes of it here happen under m_oLayoutLock.
        /// </summary>
        static Dictionary<int, TabLayout> m_dicUserLayouts = new Dictionary<int, TabLayout>();
        static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
        static object m_oLayoutLock = new object();
        /// <summary>
        /// Returns null when the user has no cached layout, and LoadLayout treats that null as the
        /// signal to build one.
        /// </summary>
        private static TabLayout m_GetLayout(int iUserID)
        {
            using ( TimedLock lk = TimedLock.Lock( m_oLayoutLock, "SiteAdmin.Layout" ) )
            {
                TabLayout layout;
                if (m_dicUserLayouts.TryGetValue(iUserID, out layout))
                    return layout;
            }

            return null;
        }
        private static void m_SetLayout(int UserID, TabLayout layout)
        {
            using ( TimedLock lk = TimedLock.Lock( m_oLayoutLock, "SiteAdmin.Layout" ) )
            {
                // The indexer replaces an existing entry instead of throwing on a duplicate key,
                // so a forced reload overwrites the old layout.
                m_dicUserLayouts[UserID] = layout;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public TabLayout LoadLayout(bool bReload)
        {
            // Layouts are cached per user, so the current session's user ID selects the entry.
            int UserID = Privitix.Directory.Session.CurrentSession.UserID;

            TabLayout layout = null;

            // The whole check, build and store runs under the lock, so a second request for the
            // same user waits and then finds the cached layout instead of building it again,
            // unless it forces a reload.
            using (TimedLock lk = TimedLock.Lock(m_oLayoutLock, "SiteAdmin.Layout"))
            {
                layout = m_GetLayout(UserID);

                // bReload rebuilds even on a cache hit, which is how ReloadPrivilegesAndLayout
                // picks up changed privileges.
                if (layout == null || bReload)
                {
                    layout = LayoutLoader<TabLayout>.Load("Layout.xml", HttpContext.Current);

                    // Merge with plugin
                    try
                    {
                        // A failure in creating the manager or enumerating plugins is caught by
                        // the outer handler, and the layout keeps only what Layout.xml gave.
                        Privitix.Web.UI.Plugin.PagePluginManager manager = new Privitix.Web.UI.Plugin.PagePluginManager();

                        foreach ( Privitix.Web.UI.Plugin.PagePlugin plugin in manager.GetPlugins(WebContext.Application.BOType, Context) )
                        {
                            // Each plugin is merged in its own try, so one failing plugin is
                            // logged and the remaining plugins are still merged.
                            try
                            {
                                layout.Merge(plugin.Layout);
                            }

                            catch ( Exception exc )
                            {
                                m_nlog.ErrorException(exc.GetType().FullName, exc);
                                m_nlog.Error("Could no extend layout with plugin: {0}", plugin.Name);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        m_nlog.ErrorException(exc.GetType().ToString(), exc);
                        m_nlog.Error("Error loading site admin extension. Message = {0}", exc.Message);
                    }

                    // Filtering happens before caching, so the cached layout is already trimmed to
                    // this session's page privileges; that is why it must be dropped when
                    // privileges change.
                    layout.FilterByPageAccessPrivileges();

                    m_SetLayout(UserID, layout);
                }
            }

            // Use a clone, so values assigned for this single rendering of the page
            // do not become part of the cached layout.
            layout = new TabLayout(layout);

            // Applied only to the per-request clone because the result depends on the client's
            // address; applying it to the cached layout would carry one address's restrictions
            // into later requests.
            PageRestriction.Apply(layout, this.Context.Request.UserHostAddress);

            // Only a forced reload notifies subclasses; a first build with bReload false does not
            // call OnLayoutLoaded.
            if (bReload)
                OnLayoutLoaded(layout);

            return layout;
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void OnLayoutLoaded(TabLayout layout)
        {
        }

        /// <summary>
        /// Gets the tab index and the content index for a content alias.
        /// </summary>
        /// <param name="strAlias"></param>
        /// <returns></returns>
        public KeyValuePair<int, int> GetPageIndex(string strAlias)
        {
            // Both counters start at -1 and are pre-incremented. Example: tab A holds contents x
            // and y, and tab B holds p, q and r. Looking up "q" moves tabIndex to 1, resets
            // pageIndex, steps it to 0 then 1, and returns (1, 1).
            int tabIndex = -1;
            int pageIndex = -1;
            bool bFound = false;

            foreach (TabLayout.Page tp in LoadLayout(false).Pages)
            {
                // The inner break leaves only the inner loop, so this flag stops the outer loop
                // before tabIndex advances past the matched tab.
                if (bFound)
                    break;

                pageIndex = -1;
                tabIndex++;

                // Get index within page
                foreach (TabLayout.Page.ContentBase page in tp.Content)
                {
                    pageIndex++;
                    if (page.Title == strAlias)
                    {
                        bFound = true;
                        break;
                    }
                }
            }

            // Index is 0-based
            KeyValuePair<int, int> pages = new KeyValuePair<int, int>(tabIndex, pageIndex);

            return pages;
        }

        /// <summary>
        /// Gets the pages based on the page/tab name.
        /// </summary>
        /// <param name="strContentTitle"></param>
        /// <returns></returns>
        public TabLayout.Page GetTabLayoutPage(string strContentTitle)
        {
            // Returns the tab that contains the matching content, not the content itself; the
            // result is null when no content title matches, and the == comparison is ordinal and
            // case-sensitive.
            TabLayout.Page tabLayoutPage = null;

            foreach (TabLayout.Page tp in LoadLayout(false).Pages)
            {
                foreach (TabLayout.Page.ContentBase page in tp.Content)
                {
                    if (page.Title == strContentTitle)
                    {
                        tabLayoutPage = tp;
                        break;
                    }
                }
            }
            return tabLayoutPage;
        }

        /// <summary>
        /// Gets the Content Base
        /// </summary>
        /// <param name="strAlias"></param>
        /// <returns></returns>
        public Privitix.Web.UI.TabLayout.Page.ContentBase GetContentBase(string strAlias)
        {
            // Same walk as GetTabLayoutPage, but returns the matching content entry rather than
            // its tab.
            Privitix.Web.UI.TabLayout.Page.ContentBase tabLayoutPage = null;

            foreach (Privitix.Web.UI.TabLayout.Page tp in LoadLayout(false).Pages)
            {
                foreach (Privitix.Web.UI.TabLayout.Page.ContentBase page in tp.Content)
                {
                    if (page.Title == strAlias)
                    {
                        tabLayoutPage = page;
                        break;
                    }
                }
            }
            return tabLayoutPage;
        }

        /// <summary>
        /// Gets the pages based on the page/tab name.
        /// </summary>
        /// <param name="strPageTitle"></param>
        /// <returns></returns>
        public TabLayout.Page GetTabLayoutPageByPageTitle(string strPageTitle)
        {
            // Matches tab titles only, not content titles, and the break keeps the first matching
            // tab.
            TabLayout.Page tabLayoutPage = null;

            foreach (TabLayout.Page tp in LoadLayout(false).Pages)
            {
                if (tp.Title == strPageTitle)
                {
                    tabLayoutPage = tp;
                    break;
                }              
            }
            return tabLayoutPage;
        }

        /// <summary>
        /// 
        /// </summary>
        public string CurrentPage
        {
            // The key is prefixed with UniqueID and stored in ViewState, so the value survives
            // postbacks and is null until first set.
            get { return (string)this.ViewState[this.UniqueID + "CurrentPage"]; }
            set { this.ViewState[this.UniqueID + "CurrentPage"] = value; }
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        protected virtual Control LoadContent(string strControlURL)
        {
            Control c = null;

            try
            {
                //__1 = /
                strControlURL = strControlURL.Replace("__1", "/");
                //__2 = .
                strControlURL = strControlURL.Replace("__2", ".");
                // __3 decodes to ~. Example: "__3__1Controls__1Users__2ascx" becomes
                // "~/Controls/Users.ascx".
                strControlURL = strControlURL.Replace("__3", "~");
                //.html files are loaded as literal text
                if (strControlURL.EndsWith(".html"))
                {
                    // The file at the mapped virtual path is read whole and emitted verbatim
                    // through a LiteralControl instead of being parsed as a control.
                    string strListItemsPath = string.Empty;

                    using (FileStream fs = File.OpenRead(Server.MapPath(strControlURL)))
                    using (StreamReader rdr = new StreamReader(fs))
                    {
                        strListItemsPath = rdr.ReadToEnd();
                    }
                    c = new LiteralControl(strListItemsPath);
                }
                else
                {
                    // A loaded control that is not a UserControl gives null here; the ID
                    // assignment below then throws NullReferenceException, and the catch turns it
                    // into an error literal.
                    c = LoadControl(strControlURL) as UserControl;
                }

                // Prevent naming conflicts with double underscored site admin controls
                strControlURL = strControlURL.Replace("/", "__1");
                strControlURL = strControlURL.Replace(".", "__2");
                strControlURL = strControlURL.Replace("~", "__3");

                // Re-encoding restores the encoded form, so "~/Controls/Users.ascx" gets the ID
                // "__3__1Controls__1Users__2ascx". The ID is distinct per path and contains only
                // letters, digits and underscores.
                c.ID = strControlURL;
            }
            catch (Exception exc)
            {
                // The caller always gets a control back: on failure it is the exception message as
                // literal text, so the page still renders.
                c = new LiteralControl(exc.Message);
                m_nlog.ErrorException(exc.GetType().ToString(), exc);
                m_nlog.Error("Could not load content = {0}", strControlURL);
            }

            return c;
        }

        /// <summary>
        /// Implementation of IPageBase
        /// </summary>
        /// <param name="ctrl">The control that request the context</param>
        /// <param name="context">From the custom application singleton.</param>
        /// <param name="strLanguageModuleName">SiteAdminLanguage module.</param>
        public override void OnUserControlRequestContext(UserControlBase ctrl,
                        out Privitix.ApplicationContext context,
                        out string strLanguageModuleName)
        {
            // User controls that ask for context get the site admin language module and the
            // application's WebContext.
            strLanguageModuleName = SITEADMIN_LANG_MOD;
            context = WebContext;//From the custom application singleton.
        }

        protected static readonly string SITEADMIN_LANG_MOD = "SiteAdmin";

        #region Control functions
        /// <summary>
        /// Forcibly starts the service, aborts running send and receive threads.
        /// </summary>
        /// <returns></returns>
        public bool StartService()
        {
            m_nlog.Trace( "Enter" );
            // The default wait for the SysMon response is 60000 ms, one minute.
            return StartService( 60000 );
        }

        /// <summary>
        /// Forcibly starts the service, aborts running send and receive threads.
        /// </summary>
        /// <returns></returns>
        public bool StartService( int iWaitForSysMonResponseTimeoutMs )
        {
            m_nlog.Trace( "Enter" );
            bool bRet = false;
            DateTime then = DateTime.MinValue;
            try
            {
                RestarterCommand cmd = new RestarterCommand( RestarterAction.Start, RestarterTarget.Service, "Privitix NMEA Service", null );
                
                string strAddress = ServerCapabilities.ServiceAddress();
                RestarterClient cl = new RestarterClient( iWaitForSysMonResponseTimeoutMs, strAddress );
                // The time is taken just before sending, so the IOException handler can tell a
                // timed-out wait from other I/O errors.
                then = DateTime.UtcNow;
                bRet = cl.SendCommand( cmd ).Status.Equals( RestarterStatus.OK );
                m_nlog.Info( "Starting NMEA OK = {0}", bRet );
            }
            catch ( System.IO.IOException exc )
            {
                DateTime now = DateTime.UtcNow;
                // Milliseconds times 10,000 gives ticks of 100 ns: 60000 ms becomes 600,000,000
                // ticks, which is 60 s. If at least that long has passed, the IOException is
                // logged at Info as a timeout rather than as an error.
                if (now - then >= new TimeSpan(iWaitForSysMonResponseTimeoutMs*10000L))
                {
                    m_nlog.Info("Waiting for SysMon response timed out when starting NMEA service (waited for {0} milliseconds). Gate application start may take several minutes. Please try again later.",
                        iWaitForSysMonResponseTimeoutMs);
                }
                else
                {
                    m_nlog.ErrorException(exc.GetType().ToString(), exc);
                    m_nlog.Error("Error starting service. Message: {0}", exc.Message);
                }
            }
            catch ( Exception exc )
            {
                m_nlog.ErrorException( exc.GetType().ToString(), exc );
                m_nlog.Error( "Error starting service. Message: {0}", exc.Message );
            }
            // Returns false on a non-OK status or any exception, since every exception is caught
            // above.
            return bRet;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <returns></returns>
        public bool StopService()
        {
            m_nlog.Trace( "Enter" );

            // Unlike StartService and IsServiceRunning there is no try/catch here, so a connection
            // or command failure propagates to the caller.
            RestarterCommand cmd = new RestarterCommand( RestarterAction.Stop, RestarterTarget.Service, "Privitix NMEA Service", null );
            string strAddress = ServerCapabilities.ServiceAddress();
            RestarterClient cl = new RestarterClient( 60000, strAddress );
            bool bRet = cl.SendCommand( cmd ).Status.Equals( RestarterStatus.OK );
            m_nlog.Info( "Starting NMEA OK = {0}", bRet );
            return bRet;
        }

        public bool IsServiceRunning()
        {
            bool bRet = false;
            m_nlog.Trace( "Enter" );
            try
            {
                RestarterCommand cmd = new RestarterCommand( RestarterAction.Status, RestarterTarget.Service, "Privitix NMEA Service", null );
                string strAddress = ServerCapabilities.ServiceAddress();
                RestarterClient cl = new RestarterClient( 60000, strAddress );
                // A status other than OK, or any exception below, reads as not running.
                bRet = cl.SendCommand( cmd ).Status.Equals( RestarterStatus.OK );
                m_nlog.Trace("Exit Ok = {0}", bRet);
            }
            catch ( Exception )
            {
                // ok here
            }
            return bRet;
        }

        public GenericCmd ExecuteCmd( FRCMD cmd )
        {
            string strAddress = ServerCapabilities.ServiceAddress();
            int iPort = ServerCapabilities.NmeaPort();
            // Each call opens its own connection under the system account, sends one command and
            // disconnects.
            WelmeRelClientCmd cl = new WelmeRelClientCmd( strAddress, iPort );
            cl.Connect( Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD );
            GenericCmd cmdRet = cl.CmdToServer( cmd );
            cl.Disconnect();

            return cmdRet;
        }

        #endregion

        protected virtual void LogOut(bool bEndResponse)
        {
            m_nlog.Info("Log out");
            try
            {
                // The session cookie is cleared first, then the logout activity is recorded, and
                // only then does the redirect run.
                Privitix.Web.SessionCookie.Get(HttpContext.Current).Clear();

                //Register the logout activity
                Privitix.Directory.Activity.ActivityManager actManager = new Privitix.Directory.Activity.ActivityManager();
                actManager.Register(Privitix.Directory.Activity.InterfaceType.Desktop, Privitix.Directory.Activity.ActivityOptions.Logout);

                // With bEndResponse true, Response.Redirect ends the request by raising
                // ThreadAbortException, and the catch below exists for that exception; any other
                // exception propagates.
                Response.Redirect("Index.aspx", bEndResponse);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
        }

        protected virtual bool UseCompressedScripts
        {
            get
            {
                // The site settings are read at most once per page instance, and the boxed value
                // is cast to bool.
                if (!m_bUseCompressedScripts.HasValue)
                {
                    SiteSettings settings = SettingsManager.GetSiteSettings();
                    m_bUseCompressedScripts = (bool)settings.GetValue(Privitix.Web.Application.SettingsKeys.SCRIPT_COMPRESSION, null, typeof(bool), m_bDefaultScriptCompression);
                }

                return m_bUseCompressedScripts.Value;
            }
        }

        /// <summary>
        /// Reloads privileges for the current user and a the layout.
        /// </summary>
        /// <param name="bPreventLockout"></param>
        public void ReloadPrivilegesAndLayout(bool bPreventLockout, int[] arrForceReloadLayoutForUserIDs)
        {
            //Load new privileges
            AuthenticationManager.Clear();

            // Re-authenticates with the current session's ID, source address and application, so
            // privileges changed in storage take effect for this session.
            int iUserID = Privitix.Directory.Session.CurrentSession.ID;
            string strIPAddress = Privitix.Directory.Session.CurrentSession.SourceAddress;
            int iAppID = Privitix.Directory.Session.CurrentSession.ApplicationID;
            new AuthenticationManager().Authenticate(iUserID, strIPAddress, iAppID );

            if (bPreventLockout )
            {
                //Make sure the current user does not lock itself out
                try
                {

                    // Make sure we have access to (permission to trigger editing of) SiteAdmin Users
                    LayoutControlReader reader = new LayoutControlReader();
                    // With bPreventLockout, the rebuilt privileges must still allow the SiteAdmin
                    // Users and SiteAdmin Roles pages on the Applications tab; a missing one
                    // raises AuthorizationException.
                    LayoutControlBag bag = reader.LoadByTabAndPageName("Applications", "SiteAdmin Users");
                    Privitix.Directory.Session.CurrentSession.AssertApplicationPrivilege("Applications", bag.ID);

                    // Make sure we have access to (permission to trigger editing of) SiteAdmin Roles
                    bag = reader.LoadByTabAndPageName("Applications", "SiteAdmin Roles");
                    Privitix.Directory.Session.CurrentSession.AssertApplicationPrivilege("Applications", bag.ID);
                }
                catch ( Privitix.Directory.Security.AuthorizationException exc )
                {
                    //Reset session
                    new AuthenticationManager().Authenticate(iUserID, strIPAddress, iAppID );
                    // The exception leaves the method, so cached layouts are not removed and the
                    // layout is not reloaded.
                    throw new Privitix.Directory.Security.AuthorizationException("Cannot remove access to editing SiteAdmin Users/Roles to self.", exc);
                }
            }

            // Remove cached layouts for users, so that when the layout is re-loaded it is refreshed with new access privileges.
            foreach (int iUserId in arrForceReloadLayoutForUserIDs ?? new int[]{})
            {
                // A null array is treated as empty (AssertPagePrivilege passes null), and the lock
                // is taken once per listed user ID.
                using (TimedLock lk = TimedLock.Lock(m_oLayoutLock, "SiteAdmin.Layout"))
                {
                    m_dicUserLayouts.Remove(iUserId);
                }
            }

            // Rebuilds and re-caches the current user's layout under the new privileges, and calls
            // OnLayoutLoaded.
            LoadLayout(true);
        }

        /// <summary>
        /// Gets the complete layout for the site admin.
        /// </summary>
        /// <returns></returns>
        internal TabLayout GetUnfilteredLayout()
        {
            // Does the same load and plugin merge as LoadLayout but skips privilege filtering,
            // client restrictions and caching, and returns a new object on each call. The lock is
            // still held during the load.
            TabLayout layout = null;
            using (TimedLock lk = TimedLock.Lock(m_oLayoutLock, "SiteAdmin.Layout"))
            {
                layout = LayoutLoader<TabLayout>.Load("Layout.xml", HttpContext.Current);

                // Merge with plugin
                try
                {
                    Privitix.Web.UI.Plugin.PagePluginManager manager = new Privitix.Web.UI.Plugin.PagePluginManager();

                    foreach (Privitix.Web.UI.Plugin.PagePlugin plugin in manager.GetPlugins(WebContext.Application.BOType, Context))
                    {
                        try
                        {
                            layout.Merge(plugin.Layout);
                        }

                        catch (Exception exc)
                        {
                            m_nlog.ErrorException(exc.GetType().FullName, exc);
                            m_nlog.Error("Could no extend layout with plugin: {0}", plugin.Name);
                        }
                    }
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.GetType().ToString(), exc);
                    m_nlog.Error("Error loading site admin extension. Message = {0}", exc.Message);
                }
            }

            return layout;
        }

        /// <summary>
        /// Checks the page privilege, throwing an exception if it is missing.
        /// </summary>
        /// <exception cref="SecurityException"></exception>
        public void AssertPagePrivilege()
        {
            // Refreshes privileges and the current user's layout first, so the checks below use
            // current data.
            ReloadPrivilegesAndLayout(false, null);

            // The page's Title is treated as a content title, and the title of the tab containing
            // it becomes the privilege name.
            string strPageTitle = GetTabLayoutPage(this.Title).Title;
            Privitix.Directory.Session.CurrentSession.AssertApplicationPrivileges(new string[]{strPageTitle});

            LayoutControlReader reader = new LayoutControlReader();
            LayoutControlBag bag = reader.LoadByTabAndPageName(strPageTitle, Title);
            // The user needs both the tab-level privilege and the privilege on this content's
            // layout control bag ID; the Assert calls throw if either is missing.
            Privitix.Directory.Session.CurrentSession.AssertApplicationPrivilege(strPageTitle, bag.ID);
        }
    }
}
