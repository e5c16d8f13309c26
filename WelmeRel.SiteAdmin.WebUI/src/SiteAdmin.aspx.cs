/*
 * Serves as the site admin shell page. Each request first checks the session's admin login
 * privilege and stores the site's base path and port as site settings, telling the server to clear
 * its settings cache when either changes. It then shows a two-level menu: binding the tabs binds
 * the submenu of the selected tab, and binding the selected submenu item loads its content control
 * into PlaceHolderContent. Client script functions write a target title into hidden fields and
 * post back through hidden buttons, whose click handlers navigate by title. Across postbacks,
 * SaveViewState records the content control IDs, LoadViewState reads them back, and
 * CreateChildControls reloads the control from them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.Activity;
using Privitix.Web.Script.Plugin;
using Privitix.Nmea;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using Privitix.Threading;

namespace WelmeRel.SiteAdmin.WebUI
{
	/// <summary>
	/// Relies on LoadLayout, LoadContent, LogOut, CurrentPage and SITEADMIN_LANG_MOD, which are not
	/// declared in this class and are called here as members of the base page.
	/// </summary>
	public class SiteAdmin : SiteAdminPage
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.HtmlControls.HtmlAnchor SiteAdminNewsLink;
		protected System.Web.UI.HtmlControls.HtmlImage ImgNewsEnvelope;

		protected System.Web.UI.WebControls.DataList DataListTabs;
		protected System.Web.UI.WebControls.DataList DataListSubMenu;
		protected System.Web.UI.WebControls.LinkButton LinkButtonLogOut;
		protected System.Web.UI.WebControls.Panel PanelStatus;
		protected System.Web.UI.WebControls.Label LabelStatus;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderContent;
		protected System.Web.UI.WebControls.Label LabelCRYear;
		protected Button ButtonSwitchControl;
		protected Button ButtonSwitchPageAndControl;
		protected HiddenField HiddenFieldSwitchState;
		protected HiddenField HiddenFieldSwithToControl;
		protected HiddenField HiddenFieldSwitchToPage;

		// saved controls for postback
		string[]			m_ContentControlIDViewState = null;
		/// <summary>
		/// Holds the content control now on display. LoadSubPage sets it for a newly chosen entry,
		/// and CreateChildControls sets it on postback from the saved IDs.
		/// </summary>
		Control				m_SelectContentControl = 
			null;

		/// <summary>
		/// Is set only by the index-based NavigateTo and stays null otherwise. LoadSubPage merges
		/// its entries into the arguments it hands to an ILayoutContentV2 control.
		/// </summary>
		NameValueCollection	m_NavigateArgs = null;
		

		// cached application level path properties
		private static string s_strWebAppBasePath = null;
		/// <summary>
		/// Is static, like the base path above, so the cached values are shared by every request in
		/// the application. Both fields are only read or written while s_oWebAppBasePathLock is
		/// held.
		/// </summary>
		private static int? s_iWebSitePortNr = null;
		private static object s_oWebAppBasePathLock = new object();

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{							
				// A missing privilege is handled in one of two ways: a session of the site admin
				// application is logged out, and a session of any other application is sent to the
				// index page.
				if (!WebContext.Session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				{
					if(WebContext.Session.ApplicationID == InstallUtils.GetSiteAdminApplication().ID)
					{
						LogOut(true);	// logout incase privilege was taken away
					}
					else
					{
						// Response.Redirect ends the request by throwing ThreadAbortException,
						// which the first catch below swallows, so LogOut is not reached.
						Response.Redirect("Index.aspx");	// this session is for a different application
					}
				}
				else
				{
					ActivityManager activityManager = new ActivityManager();
					activityManager.Register(InterfaceType.Desktop, ActivityOptions.None);																

					// Runs on every request, postbacks included, and before the menu is built.
					m_updatePortAndBasePathSettings();					

					Page.Title = PageTitle;
					AddClientContextScript();
					// On a first request, query string page=2:1 selects tab index 2 and submenu
					// index 1. A value without exactly one colon leaves the indexes as they are,
					// and a non-numeric part throws, is logged, and still lets LoadLayout run.
					if (!IsPostBack)
					{
						try
						{                            
                            if(!string.IsNullOrEmpty(Request.QueryString["page"]))
                            {
                                string[] page = Request.QueryString["page"].Split(':');
                                if (page.Length == 2)
                                {
                                    DataListTabs.SelectedIndex = int.Parse(page[0]);
                                    DataListSubMenu.SelectedIndex = int.Parse(page[1]);
                                }                                
                            }
                            else
                            {
                                DataListTabs.SelectedIndex = 0;
                                DataListSubMenu.SelectedIndex = 0;
                            }
							LabelCRYear.Text = DateTime.Now.Year.ToString();
						}
						catch (Exception ex)
						{							
							m_nlog.ErrorException(ex.GetType().ToString(), ex);
							m_nlog.Error("Could not parse QueryString: page = {0} ",Request.QueryString["page"]);
						}                        
						// Runs after the indexes are set, because the tab and submenu binding
						// picks the item to expand and load from SelectedIndex.
						LoadLayout(true);
					}				

						// Registers the script once per page type and key. It uses the rendered
						// ClientIDs so that the function finds the hidden fields and posts back as
						// ButtonSwitchControl, whose click handler then reads them.
						if(!Page.ClientScript.IsClientScriptBlockRegistered(GetType(), "doPostbackSwitchControl"))
						{
                            string eventJavaScript = "function doPostbackSwitchControl(controlTitle, state){" +
                                    "document.getElementById('" + HiddenFieldSwitchState.ClientID + "').value=state;" +
                                    "document.getElementById('" + HiddenFieldSwithToControl.ClientID + "').value=controlTitle;" +
                                    "__doPostBack('" + ButtonSwitchControl.ClientID + "', '');" +
                                "}";

							Page.ClientScript.RegisterClientScriptBlock(GetType(), "doPostbackSwitchControl", eventJavaScript, true);
						}

						// Does the same as the block above, but also writes a page title, so
						// ButtonSwitchPageAndControl_Click can pick both the tab and the submenu
						// entry.
						if(!Page.ClientScript.IsClientScriptBlockRegistered(GetType(), "doPostbackSwitchPageAndControl"))
						{
                            string eventJavaScript = "function doPostbackSwitchPageAndControl(pageTitle, controlTitle, state){" +
                                    "document.getElementById('" + HiddenFieldSwitchState.ClientID + "').value=state;" +
                                    "document.getElementById('" + HiddenFieldSwithToControl.ClientID + "').value=controlTitle;" +
                                    "document.getElementById('" + HiddenFieldSwitchToPage.ClientID + "').value=pageTitle;" +
                                    "__doPostBack('" + ButtonSwitchPageAndControl.ClientID + "', '');" +
                                "}";

							Page.ClientScript.RegisterClientScriptBlock(GetType(), "doPostbackSwitchPageAndControl", eventJavaScript, true);
						}

				}
			}
            catch (System.Threading.ThreadAbortException)
            {
                // normal behaviour caused by the Response.Redirect("Index.aspx"); check http://support.microsoft.com/kb/312629
            }
            catch (Exception ex)
            {
                // Any other failure during load ends the session, not just the request.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error in Page_Load. Redirect to login");
                LogOut(true);
            }
        }

        // parse the port number of the web site from the uri and return it, return null on parse errors
        private int? m_parsePortNumber()
        {
            int? portNumber = null;
            try
            {
                if (HttpContext.Current.Request.Url.AbsoluteUri != null)        // this can theoretically be null
                {
                    Uri uri = new Uri(HttpContext.Current.Request.Url.AbsoluteUri);
                    portNumber = uri.Port;
                }
            }
            catch (UriFormatException urie)
            {
                m_nlog.Error("Error parsing the request absolute Uri to determine port number. Error message: {0}", urie.Message);
            }
            return portNumber;
        }

        // parse the first path name ignoring "SiteAdmin" and return it
        private string m_parseCurrentBasePath()
        {
            // For "/admin/SiteAdmin.aspx", the leading slash is trimmed and the split gives
            // "admin", so the result is "/admin". For "/SiteAdmin/Page.aspx", the first segment
            // matches "siteadmin" case-insensitively, so the result is "/".
            string[] paths = (HttpContext.Current.Request.Path != null) ? HttpContext.Current.Request.Path.TrimStart('/').Split('/') : null;
            string basePath = (paths != null && paths.Length > 0) ? paths[0] : null;
            if (basePath != null && basePath.Equals("siteadmin", StringComparison.InvariantCultureIgnoreCase))
            {
                basePath = "";
            }
            // A null first segment also yields "/", because concatenating a null string adds
            // nothing.
            return '/' + basePath;      // add / to make it easy in the front end              
        }

        // if basePath setting has changed update site settings and send request to core to update its local settings
        // if port number setting has changed update site settings and send request to core to update its local settings
        private void m_updatePortAndBasePathSettings()
        {
            string basePath = m_parseCurrentBasePath();

            if (basePath != null)       // we looked at this
            {
                // Serializes requests so that the static cache and the site settings writes are
                // checked and updated as one step.
                using (var tl = TimedLock.Lock(s_oWebAppBasePathLock, "SiteAdmin.WebAppBasePath"))
                {
                    try
                    {
                        bool settingHasChanged = false;
                        // Loads the cache from the stored setting on first use. If the setting is
                        // absent or not a string, the cache stays null and the check below writes
                        // the current path.
                        if (s_strWebAppBasePath == null)
                        {
                            s_strWebAppBasePath = SettingsManager.GetSiteSettings().GetValue("WebAppBasePath") as string;
                        }

                        // Writes the setting only when the request's path differs from the cached
                        // one. For example, a cache of "/" and a request under "/admin" stores
                        // "/admin".
                        if (s_strWebAppBasePath == null || basePath != s_strWebAppBasePath)
                        {
                            s_strWebAppBasePath = basePath;
                            SiteSettings settings = SettingsManager.GetSiteSettings();
                            settings.SetValue("WebAppBasePath", s_strWebAppBasePath);
                            settings.Update();
                            settingHasChanged = true;
                        }

                        int? portNumber = m_parsePortNumber();  // this value must be the same for all requests incase redundant web sites have been setup so it does not need cache as well

                        // read site setting for port number on first call and parse it then
                        if (!s_iWebSitePortNr.HasValue)
                        {
                            object portSiteSetting = SettingsManager.GetSiteSettings().GetValue("WebSitePortNr");
                            // Accepts only a stored int. A missing value or a value of another
                            // type leaves the cache empty, so the comparison below treats the port
                            // as unknown.
                            if (portSiteSetting != null && portSiteSetting is int)
                            {                                
                                s_iWebSitePortNr = (int)portSiteSetting;
                            }
                        }
                        
                        // update site setting if s_iWebSitePortNr has a value or portNumber has but not both and both are not null and the settings differ
                        if (((s_iWebSitePortNr.HasValue || portNumber.HasValue) && (!portNumber.HasValue || !s_iWebSitePortNr.HasValue || portNumber.Value != s_iWebSitePortNr.Value)))
                        {
                            SiteSettings settings = SettingsManager.GetSiteSettings();
                            s_iWebSitePortNr = portNumber.Value;
                            if(s_iWebSitePortNr.HasValue)
                            {
                                settings.SetValue("WebSitePortNr", s_iWebSitePortNr);
                            }
                            else
                            {
                                settings.RemoveValue("WebSitePortNr");
                            }
                            settings.Update();
                            settingHasChanged = true;
                        }

                        // A change to either setting makes the code connect to the server, send a
                        // Cache Clear command for the settings manager, and disconnect. This lets
                        // the server reload the new values.
                        if (settingHasChanged)
                        {
                            WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                            client.Connect("TRUST", Privitix.Directory.Session.CurrentSession.User.Username /* dont care who */, null);
                            FRCMD parser = new Privitix.Nmea.Command.Cache(new SettingsManager(), Privitix.Nmea.Command.ICacheAction.Clear, null);
                            client.CmdToServer(parser);
                            client.Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and not rethrown, so the page load carries on with
                        // whatever was cached before the failure.
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        m_nlog.Error("Error updating site base path as a site setting: {0}", ex.Message);
                    }
                }
            }
        }

		protected override void OnLoadComplete(System.EventArgs e)
		{
			// Always clean these fields to prevent postback
			HiddenFieldSwitchState.Value = "";
			// Postback click events have already run by the time LoadComplete fires, so the switch
			// handlers have read these values before they are cleared.
			HiddenFieldSwithToControl.Value = "";

			base.OnLoadComplete(e);
		}

		/// <summary>
		/// Receives the control title written by doPostbackSwitchControl and navigates with the
		/// title-only overload.
		/// </summary>
		protected void ButtonSwitchControl_Click(object sender, System.EventArgs e)
		{
			NavigateTo(HiddenFieldSwithToControl.Value);
		}

		protected void ButtonSwitchPageAndControl_Click(object sender, System.EventArgs e)
		{
			NavigateTo(HiddenFieldSwitchToPage.Value, HiddenFieldSwithToControl.Value);
		}

		/// <summary>
		/// Stores args for LoadSubPage. Rebinding the menu then binds the submenu of the selected
		/// tab and loads the selected entry. Errors are only logged, so the page keeps its previous
		/// content.
		/// </summary>
		public override void NavigateTo(int iTabInx, int iPageInx, NameValueCollection args)
		{
			try
			{			
				m_NavigateArgs = args;

				DataListTabs.SelectedIndex = iTabInx;
				DataListSubMenu.SelectedIndex = iPageInx;
				BuildMenu(LoadLayout(false));
			}
			catch(Exception ex)
			{				
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception.Message: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Navigate to a specific tab using the p:Page Title as parameter (ignoring the p:page content)
		/// </summary>
		/// <remarks>BIG-233</remarks>
		/// <param name="strPageContentTitle"></param>
		[Obsolete("Can cause name clashes between tabs with unintended behaviour. Use the overloaded method which specifies both the named tab and subpage.")]
		public void NavigateTo(string strPageContentTitle)
		{
			try
			{
				// Find the tab to switch to
                var tabLayoutPage = GetTabLayoutPage(strPageContentTitle);
                // GetTabIndex returns -1 when no tab's text matches, which leaves no tab selected.
                var tabIndex = GetTabIndex(tabLayoutPage.Title);
				DataListTabs.SelectedIndex = tabIndex;
				// The submenu is bound to the new tab before GetSubMenuIndex runs, because that
				// method searches the current DataListSubMenu items.
				BuildSubMenu(tabLayoutPage);

				// Find the sub menu to load
				var subMenuIndex = GetSubMenuIndex(strPageContentTitle);
				DataListSubMenu.SelectedIndex = subMenuIndex;
				BuildMenu(LoadLayout(false));
			}
			catch(Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception.Message: {0}", ex.Message);
			}
		}

        /// <summary>
        /// Looks up the tab by its page title, binds that tab's submenu, and then finds the content
        /// entry by title within it. The final BuildMenu loads the selected content.
        /// </summary>
        public void NavigateTo(string strPageTitle, string strContentTitle)
        {
            try
            {
                var tabLayoutPage = GetTabLayoutPageByPageTitle(strPageTitle);
                int tabIndex = GetTabIndex(strPageTitle);
                DataListTabs.SelectedIndex = tabIndex;
                BuildSubMenu(tabLayoutPage);

                int subMenuIndex = GetSubMenuIndex(strContentTitle);
                DataListSubMenu.SelectedIndex = subMenuIndex;
                BuildMenu(LoadLayout(false));
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Exception.Message: {0}", ex.Message);
            }
        }

		/// <summary>
		/// Compares against the rendered LinkButton text. The loop does not stop at a match, so
		/// with duplicate titles the last matching item wins, and -1 means no match.
		/// </summary>
		private int GetTabIndex(string strTabTitle)
		{
			int tabIndex = -1;
			foreach (DataListItem item in DataListTabs.Items)
			{
				LinkButton linkButtonTab = item.FindControl("LinkButtonTab") as LinkButton;
				if (linkButtonTab != null && linkButtonTab.Text == strTabTitle)
				{
					tabIndex = item.ItemIndex;
				}
			}
			return tabIndex;
		}

		/// <summary>
		/// Follows the same rules as GetTabIndex, applied to the submenu items. The last match
		/// wins, and -1 means no match.
		/// </summary>
		private int GetSubMenuIndex(string strSubMenuTitle)
		{
			int subMenuIndex = -1;
			foreach (DataListItem item in DataListSubMenu.Items)
			{
				LinkButton linkButtonSubMenu = item.FindControl("LinkButtonSubMenu") as LinkButton;
				if (linkButtonSubMenu != null && linkButtonSubMenu.Text == strSubMenuTitle)
				{
					subMenuIndex = item.ItemIndex;
				}
			}
			return subMenuIndex;
		}

		protected override void OnLayoutLoaded(Privitix.Web.UI.TabLayout layout)
		{
			BuildMenu(layout);
		}

		/// <summary>
		/// A session exception is logged at info level and ends in a forced logout, after which the
		/// method reports true.
		/// </summary>
		public override bool OnSessionException(Exception ex)
		{
			m_nlog.InfoException(ex.GetType().ToString(), ex);
			m_nlog.Info("Session has expired.");
			LogOut(true);
			return true;
		}

		// Load the tab menu
		protected virtual void BuildMenu(Privitix.Web.UI.TabLayout layout)
		{
			// DataBind raises DataListTabs_ItemDataBound once per page, and that handler binds the
			// submenu for the selected tab.
			DataListTabs.DataSource = layout.Pages;
			DataListTabs.DataBind();
		}

		// Load the sub menu
		protected virtual void BuildSubMenu(Privitix.Web.UI.TabLayout.Page page)
		{			
			DataListSubMenu.DataSource = page.Content;
			DataListSubMenu.DataBind();
		}

		protected void DataListTabs_ItemDataBound(object sender, DataListItemEventArgs e)
		{
			// Items that are not layout pages are skipped entirely.
			Privitix.Web.UI.TabLayout.Page page =	e.Item.DataItem as Privitix.Web.UI.TabLayout.Page;

			if (page != null)
			{
				// Header, footer and separator items carry no tab button, so only the item rows
				// get their text set.
				if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.SelectedItem
					|| e.Item.ItemType == ListItemType.AlternatingItem)
				{
					// Get the LinkButtonTab outselve
					LinkButton linkButtonTab = e.Item.FindControl("LinkButtonTab") as LinkButton;
					if (linkButtonTab != null)
					{
						// Looks up the title and description keys in the site admin language
						// module, so the shown text is localized and not the raw key.
						linkButtonTab.Text = WebContext.Locale.Lang[SITEADMIN_LANG_MOD].Server[page.Title];
						linkButtonTab.ToolTip = WebContext.Locale.Lang[SITEADMIN_LANG_MOD].Server[page.Description];
					}
				}

				// Only the selected tab binds the submenu, so the submenu always lists that tab's
				// content.
				if (e.Item.ItemType == ListItemType.SelectedItem)
				{
					// Load the lin buttons and bind the title and descriptions
					BuildSubMenu(page);
				}
			}
		}

		/// <summary>
		/// Switching tabs always selects the new tab's first submenu entry before the menu is
		/// rebound.
		/// </summary>
		protected void DataListTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{				
				// Reset the sub menu
				DataListSubMenu.SelectedIndex = 0;
				// Reload the layout
				BuildMenu(LoadLayout(false));
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error changing tab to Index = {0} Message: {1}", DataListTabs.SelectedIndex, ex.Message);
			}
		}

		protected void DataListSubMenu_ItemDataBound(object sender, DataListItemEventArgs e)
		{
			// Is cast before the try block so that the catch can log which entry failed.
			Privitix.Web.UI.TabLayout.Page.ContentBase contentBase = e.Item.DataItem as Privitix.Web.UI.TabLayout.Page.ContentBase;	
			
			try
			{
				if (contentBase != null)
				{
					if(e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.SelectedItem
						|| e.Item.ItemType == ListItemType.AlternatingItem)
					{
						// Get the LinkButtonTab outselve
						LinkButton linkButtonSubMenu = 
							e.Item.FindControl("LinkButtonSubMenu") as LinkButton;
						
						// Set the content based on which one is selected
						if(linkButtonSubMenu != null)
						{
							linkButtonSubMenu.Text = WebContext.Locale.Lang[SITEADMIN_LANG_MOD].Server[contentBase.Title];
							linkButtonSubMenu.ToolTip = WebContext.Locale.Lang[SITEADMIN_LANG_MOD].Server[contentBase.Description];
						}
					}

					// Only the selected submenu entry loads its content, and this happens during
					// data binding.
					if(e.Item.ItemType == ListItemType.SelectedItem)
					{
						LoadSubPage(contentBase);
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error changing loading Page = {0} Message: {1}", contentBase, ex.Message);
			}
		}

        protected void LoadSubPage(Privitix.Web.UI.TabLayout.Page.ContentBase subPage)
		{
			// Runs OnUnload on the previous ILayoutContentV2 control only when a different entry
			// is chosen. Reloading the same title skips this step.
			if(subPage.Title != CurrentPage)
			{
				// If there is a SelectedContentControl, run OnUnload
				if(m_SelectContentControl is Privitix.Web.UI.ILayoutContentV2)
				{
					((Privitix.Web.UI.ILayoutContentV2)m_SelectContentControl).OnUnload();
				}
			}

			PageTitle = WebContext.Locale.Lang[SITEADMIN_LANG_MOD].Server[subPage.Title];
			Page.Title = PageTitle;
			CurrentPage = subPage.Title;
			
			// Prepare arguments
			NameValueCollection args = new NameValueCollection();

			// A Control entry loads its content from VirtualPath and passes its Argument as
			// args["default"]. A WebPage entry renders its own control, and any other kind of
			// entry leaves the previous control in the field.
			if(subPage is Privitix.Web.UI.TabLayout.Page.Control)
			{
				// Load the controls
				m_SelectContentControl = LoadContent(((Privitix.Web.UI.TabLayout.Page.Control)subPage).VirtualPath);
				args["default"] = ((Privitix.Web.UI.TabLayout.Page.Control)subPage).Argument;
			}
			else
			{
				if(subPage is Privitix.Web.UI.TabLayout.Page.WebPage)
				{
					Privitix.Web.UI.TabLayout.Page.WebPage webPage	= (Privitix.Web.UI.TabLayout.Page.WebPage)subPage;
					m_SelectContentControl			= webPage.RenderControl();
				}
			}

			// Never cache control, so OnLoaded could run on Page_Load
			if (m_SelectContentControl != null)
			{
				// The placeholder holds only one content control at a time, which SaveViewState
				// relies on when it records the IDs. Mono keeps control state by registration order:
				// the content it drops keeps none, and the new content takes none of the posted
				// state, else either's entries would be handed to the other's controls.
				foreach (Control oldContent in PlaceHolderContent.Controls)
				{
					m_UnregisterControlState(oldContent);
				}
				// Clears the child control state that was posted, so the new content cannot pick
				// up entries that belonged to the old content.
				ClearChildControlState();
				PlaceHolderContent.Controls.Clear();
				PlaceHolderContent.Controls.Add(m_SelectContentControl);

				if(m_SelectContentControl is Privitix.Web.UI.ILayoutContentV2)
				{
					// The navigation arguments are copied after "default" has been set, so a
					// "default" key in them replaces the entry's Argument.
					if(m_NavigateArgs != null)
					{						
						foreach(string key in m_NavigateArgs)
						{
							args[key] = m_NavigateArgs[key];
						}
					}
					((Privitix.Web.UI.ILayoutContentV2)m_SelectContentControl).OnLoaded(false, this, args);
				}
				else if(m_SelectContentControl is Privitix.Web.UI.ILayoutContent)
				{
					((Privitix.Web.UI.ILayoutContent)m_SelectContentControl).OnLoaded(false);
				}

				// Looks up script plugins by the entry title plus ".aspx". A failure here is only
				// logged and does not undo the content that was loaded.
				try
				{
					// Include any plugins which are loaded
					PluginManager pluginManager = new PluginManager();
					pluginManager.IncludeScriptPlugin(WebContext.Application.ID, HttpContext.Current, WebContext.Session, subPage.Title + ".aspx");
				}
				catch (Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().ToString(), ex);
					m_nlog.Error("Could not load script plugins. Message: {0}", ex.Message);
				}
			}
		}

		/// <summary>
		/// Walks the whole subtree, so nested controls of the dropped content also lose their
		/// registration.
		/// </summary>
		private void m_UnregisterControlState(Control control)
		{
			Page.UnregisterRequiresControlState(control);
			foreach (Control child in control.Controls)
			{
				m_UnregisterControlState(child);
			}
		}

		/// <summary>
		/// Keeps the selected tab and rebinds the menu, and that binding loads the newly selected
		/// submenu entry.
		/// </summary>
		protected void DataListSubMenu_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{							
				// Reload the layout
				BuildMenu(LoadLayout(false));
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error changing sub menue index to: {0}. Message: {1}", DataListSubMenu.SelectedIndex, ex.Message);
			}
		}

		/// <summary>
		/// Logs out with false as the argument, where the privilege and error paths pass true.
		/// </summary>
		protected void LinkButtonLogOut_Click(object sender, System.EventArgs e)
		{
			LogOut(false);
		}

		protected virtual string PageTitle
		{
			// Is kept in ViewState, so on a postback Page_Load can restore the title before any
			// content is reloaded.
			get { return ViewState["_PageTitle"] as string; }
			set { ViewState["_PageTitle"] = value; }
		}
		
		/// <summary>
		/// Saves a two-element array of the placeholder's content IDs and the base state.
		/// LoadViewState recognizes this shape.
		/// </summary>
		protected override object SaveViewState()
		{
			// Fixing viewstate for dyncamicly loaded controls
			if (PlaceHolderContent != null)
			{
				object[] viewState = new object[2];

				// Save content id
				List<string> contentControlID = new List<string>();
				foreach (Control c in PlaceHolderContent.Controls)
				{
                    // Records the ID of each control in the placeholder, which LoadSubPage keeps
                    // to a single content control.
                    contentControlID.Add(c.ID);
				}
				viewState[0] = contentControlID.ToArray();

				// Save base view state
				viewState[1] = base.SaveViewState();

				return viewState;
			}
			else
			{
				return base.SaveViewState();
			}
		}

		protected override void LoadViewState(object savedState)
		{
			// Any state that is not a two-element array goes to the base page unchanged, and in
			// that case no content IDs are restored.
			if ((savedState is object[]) && ((object[])savedState).Length == 2)
			{
				object[] viewState = (object[])savedState;
				// Keeps the saved IDs so that CreateChildControls can reload the content before
				// the posted values are applied.
				m_ContentControlIDViewState = (string[])viewState[0];
				base.LoadViewState(viewState[1]);
			}
			else
			{
				base.LoadViewState(savedState);
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Recreate content control
			if (m_ContentControlIDViewState != null)
			{
				// Loads a control for each saved ID. When there are several IDs, only the last one
				// stays in the field.
				foreach (string id in m_ContentControlIDViewState)
				{
					m_SelectContentControl = LoadContent(id);
				}
			}

			// Insert data into template
			if (m_SelectContentControl != null)
			{
				// Adds the control only if it is not already in the placeholder. OnLoaded(true)
				// then marks a recreated control, where LoadSubPage passes false for new content.
				if (!PlaceHolderContent.Controls.Contains(m_SelectContentControl))
				{
					// Clear all children in placeholder
					PlaceHolderContent.Controls.Clear();
					try
					{
						PlaceHolderContent.Controls.Add(m_SelectContentControl);
					}
					catch (HttpException)
					{
						// Ignore error if control is already loaded
						// To ignore some postdata problems
						PlaceHolderContent.Controls.Add(m_SelectContentControl);
					}

					if (m_SelectContentControl is Privitix.Web.UI.ILayoutContent)
					{
						((Privitix.Web.UI.ILayoutContent)m_SelectContentControl).OnLoaded(true);
					}
				}
			}

			// Sets the flag so that the base page does not build the child controls again later in
			// the request.
			ChildControlsCreated = true;
		}

		public string SwitchState
		{
			// Exposes the hidden state field that the client script writes, and OnLoadComplete
			// clears it on every request.
			set { HiddenFieldSwitchState.Value = value; }
			get { return HiddenFieldSwitchState.Value; }
		}

		/// <summary>
		/// Sets the status for the page with the css class 'success'
		/// </summary>
		/// <param name="strMessage">Message to show</param>
		public void TriggerSuccess(string strMessage)
		{
			SetStatus(strMessage, StatusType.Success);
		}

		/// <summary>
		/// Sets the status for the page with the css class 'error'
		/// </summary>
		/// <param name="strMessage">Message to show</param>
		public void TriggerError(string strMessage)
		{
			SetStatus(strMessage, StatusType.Error);
		}

		/// <summary>
		/// Sets the status for the page with the css class 'info'
		/// </summary>
		/// <param name="strMessage">Message to show</param>
		public void TriggerInfo(string strMessage)
		{
			SetStatus(strMessage, StatusType.Info);
		}

		/// <summary>
		/// Maps the status type to a CSS class. A value not handled by the switch leaves the class
		/// empty, but the message is still shown.
		/// </summary>
		public void SetStatus(string strMessage, StatusType type)
		{
            string strCssClass = string.Empty;
			switch (type)
			{
				case StatusType.Error:
					strCssClass = "error";
					break;
				case StatusType.Notice:
					strCssClass = "notice";
					break;
				case StatusType.Info:
					strCssClass = "info";
					break;
				case StatusType.Success:
					strCssClass = "success";
					break;
			}
			DisplayMessage(strMessage, strCssClass);
		}

		public void DisplayMessage(string strMessage, string strCssClass)
		{
			// The panel stays visible until HideMessageLabels is called, whatever the status type.
			LabelStatus.Text = strMessage;
			PanelStatus.CssClass = strCssClass;
			PanelStatus.Visible = true;
		}

		public void HideMessageLabels()
		{
			PanelStatus.Visible = false;
		}

		/// <summary>
		/// Notice has no Trigger helper and is reached only through SetStatus.
		/// </summary>
		public enum StatusType
		{
			Error,
			Notice,
			Info,
			Success,
		}

	}
}
