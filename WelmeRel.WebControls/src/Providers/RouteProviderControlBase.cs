using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;
using WelmeRel.WebControls.Controls;
using Privitix.Message;
namespace WelmeRel.WebControls.Providers
{
    /// <summary>
    /// Used for the SMS and Email Route control.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class RouteProviderControlBase<T> : Privitix.Web.UI.UserControlBase, Privitix.Web.UI.ILayoutContent where T : ProviderBag
    {
        #region Enums
        #region PageMode Enumeration
        /// <summary>
        /// Indicates the type of operation the control is to perform.
        /// </summary>
        public enum PageMode
        {
            /// <summary>
            /// List routes.
            /// </summary>
            List,
            /// <summary>
            /// Create new route.
            /// </summary>
            New,
            /// <summary>
            /// Edit an existing route.
            /// </summary>
            Edit
        }
        #endregion
        #endregion

        #region Members
        /// <summary>
        /// The logger.
        /// </summary>
        protected static NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts in List mode each request. Only SetPageMode changes it, and the value is not kept
        /// in view state, so the current mode is rebuilt from events on each postback.
        /// </summary>
        private PageMode m_pageMode = PageMode.List;
        
        // View state
        private string m_strMPControlViewStateID = null;
        #endregion

        #region User Controls

        // Handling errors
        protected Panel ErrorMessagePanel;
        /// <summary>
        /// Hidden until ShowError is called. Every handler below catches its exception and reports
        /// it here instead of letting it reach the page.
        /// </summary>
        protected Label ErrorLabel;

        // Message Provider
        protected DropDownList DropDownListProvider;

        // Views
        protected MultiView MultiViewProviders;
        protected View ViewListProviders;
        /// <summary>
        /// Shared by the New and Edit modes. SetPageMode switches between this view and
        /// ViewListProviders.
        /// </summary>
        protected View ViewEditProviders;
        protected GridView GridViewProviders;
        protected Panel PanelSelectProvider;
        /// <summary>
        /// Holds the provider details form that is loaded at run time. ButtonSave_Click,
        /// SaveViewState and CreateChildControls all look here for the IProviderFormControl.
        /// </summary>
        protected Panel PanelEditProvider;        

        // Commands
        protected Button ButtonSave;
        protected Button ButtonCancel;
        /// <summary>
        /// Shown only in Edit mode, because a route that is still being created has no ID to
        /// delete.
        /// </summary>
        protected Button ButtonDelete;
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Returns the command for retrieving a list of all routes supported by the service.
        /// </summary>
        /// <returns></returns>
        protected abstract FRCMD GetProvidersTypesCommand();

        /// <summary>
        /// Returns the command for retrieving a list of all configured routes for a service instance.
        /// </summary>
        /// <returns></returns>
        protected abstract FRCMD GetSelectProvidersCommand();

        /// <summary>
        /// Returns the save command.
        /// </summary>
        /// <returns></returns>
        protected abstract FRCMD GetSaveProviderCommand(T pBag);

        /// <summary>
        /// Returns the delete command.
        /// </summary>
        /// <returns></returns>
        protected abstract FRCMD GetDeleteProviderCommand(int iProviderID);

        /// <summary>
        /// Returns the move down command.
        /// </summary>
        /// <returns></returns>
        protected abstract FRCMD GetMoveDownProviderCommand(int iProviderID);

        /// <summary>
        /// Returns the move up command.
        /// </summary>
        /// <returns></returns>
        protected abstract FRCMD GetMoveUpProviderCommand(int iProviderID);

        /// <summary>
        /// Adds the form html for the supplied provider type. The control also sets 
        /// active view to ViewEditProviders.
        /// </summary>
        /// <param name="iTypeID"></param>
        /// <param name="strTypeName"></param>
        /// <param name="strVPathProviderDetails"></param>
        protected abstract void AppendCreateProviderForm(int iTypeID, string strTypeName, string strVPathProviderDetails);

        /// <summary>
        /// Adds the form html for the supplied provider. The control also sets
        /// active view to ViewEditProviders.
        /// </summary>
        /// <param name="strVPathProviderDetails"></param>
        /// <param name="cpBag"></param>
        protected abstract void AppendEditProviderForm(string strVPathProviderDetails, ProviderBag cpBag);

        /// <summary>
        /// Converts a raw data row to a provider bag.
        /// </summary>
        /// <param name="frRow"></param>
        /// <returns></returns>
        protected abstract T ConvertRowToProviderBag(FRROW frRow);
        #endregion

        #region Event Handlers
        /// <summary>
        /// Fired whenever the page mode is changed.
        /// </summary>
        public event PageModeChangedHandler PageModeChanged;
        #endregion

        #region Event Delegates
        /// <summary>
        /// Used for the page mode changed event.
        /// </summary>
        /// <param name="pageMode"></param>
        public delegate void PageModeChangedHandler(PageMode pageMode);
        #endregion

        #region Page Event Handlers

        /// <summary>
        /// Handles this control's Load event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            // The delete confirmation arrives as a postback whose event target is
            // "confirmDeleteProvider", not as a button click event.
            if (Page.IsPostBack)
            {
                string strParameter = Request.Params["__EVENTTARGET"].ToString();

                // Delete confirmed
                if (strParameter.Equals("confirmDeleteProvider"))
                {
                    try
                    {
                        // ProviderID comes from view state and is set only by SetPageMode(Edit).
                        // It is 0 when no route has been opened for editing, and then nothing is
                        // deleted.
                        if (ProviderID > 0)
                        {
                            DeleteProvider(ProviderID);

                            // Reload the route overview page.
                            SetPageMode(PageMode.List);
                        }
                    }
                    catch (Exception ex)
                    {
                        nlog.ErrorException(ex.GetType().ToString(), ex);
                        nlog.Error("Error deleting the provider. Message: {0}", ex.Message);
                        ShowError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Must be called when all the client scripts have been loaded.
        /// </summary>
        public virtual void OnLoaded(bool bIsPostBack)
        {
            // Must run after the client scripts are loaded. On a postback, the dropdown and grid
            // are restored from view state instead.
            try
            {
                // Is this a postback or the first load?
                if (!bIsPostBack)
                {
                    // Bind to the dropdown list.
                    BindProviderTypes();

                    // Load previosly saved SMS routes into the list view, which the markup no longer
                    // selects (a view index set in markup overrides the one kept across postbacks).
                    SetPageMode(PageMode.List);
                }
            }
            catch (Exception ex)
            {
                nlog.ErrorException(ex.GetType().ToString(), ex);
                nlog.Error("Error loading the page. Message: {0}", ex.Message);

                ShowError(ex);
            }
        }
        #endregion

        #region Control Event Handlers

        /// <summary>
        /// Binds the provider types to the provider dropdown list.
        /// </summary>
        protected void BindProviderTypes()
        {
            DropDownListProvider.Items.Clear();

            // The placeholder has index 0 and value "-1".
            // DropDownListProvider_SelectedIndexChanged treats index 0 as a return to List mode.
            ListItem item = new ListItem("--- Add New Provider ---", "-1");
            DropDownListProvider.Items.Add(item);
            foreach (T bag in ProviderTypes)
            {
                // Only the short type name is shown. "A.B.SmsRoute" appears as "SmsRoute".
                ProviderBag providerType = (ProviderBag)bag;

                item = new ListItem(ParseBOType(providerType.BoType), providerType.TypeID.ToString());
                DropDownListProvider.Items.Add(item);
            }
        }

        /// <summary>
        /// Binds the available message routes to the grid. 
        /// 
        /// </summary>
        protected void BindRoutesToGrid()
        {
            // Asks the server for the current routes on every call. The cached list that results
            // is what an Edit command's row index points into.
            GenericCmd ret = ExecuteCmd(GetSelectProvidersCommand());

            TableCmdBuilder cmdBuilder = new TableCmdBuilder(ret);

            List<T> arrRoutes = new List<T>();
            foreach (FRROW frRow in cmdBuilder.GetRows())
            {
                // Convert to route object and add to cache.
                arrRoutes.Add(ConvertRowToProviderBag(frRow));
            }
            // Save to cache.
            this.RoutesCache = arrRoutes;

            // Bind to datagrid.
            GridViewProviders.DataSource = arrRoutes;
            // Binding raises GridViewProviders_RowDataBound for each row, which sets the button
            // arguments from this list.
            GridViewProviders.DataBind();
        }

        /// <summary>
        /// Handles the Change event for the dropdownlist.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DropDownListProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Createing new message route.
            if (DropDownListProvider.SelectedIndex > 0)
            {
                // The values come from BindProviderTypes and are always TypeID numbers, since the
                // "-1" placeholder is excluded by the index check.
                int iMessageProviderTypeID = int.Parse(DropDownListProvider.SelectedValue);
                ProviderBag item = (ProviderBag)GetProviderType(iMessageProviderTypeID);
                // If no cached type has this ID, nothing happens and the page stays in its current
                // mode.
                if (item != null)
                {
                    // The mode is set before the form is appended, because SetPageMode(New) hides
                    // the selector panel and activates the edit view that the form goes into.
                    SetPageMode(PageMode.New);

                    // Add
                    string strAbsClientFile = null;
                    if (!string.IsNullOrEmpty(item.VirtualASCXFilePath))
                        strAbsClientFile = ResolveUrl(item.VirtualASCXFilePath);

                    // The path is null when the type has no details control, and the subclass gets
                    // it as is.
                    AppendCreateProviderForm(item.TypeID, item.BoType, strAbsClientFile);
                }
            }
            else
            {
                SetPageMode(PageMode.List);
            }
        }
        
        /// <summary>
        /// Handles user events from the grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewProviders_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                switch (e.CommandName)
                {
                    case ("EditProvider"): 
                        // For edit, the argument is a row index into RoutesCache, not an ID. This
                        // depends on the cache holding the same order as the last grid binding.
                        int iRouteIndex = Convert.ToInt32(e.CommandArgument);
                        ProviderBag selectedProvider = (ProviderBag)RoutesCache[iRouteIndex];

                        if (selectedProvider != null)
                        {
                            // Keeps the dropdown showing the type of the route being edited.
                            DropDownListProvider.SelectedValue = selectedProvider.TypeID.ToString();

                            // Stores the route ID in view state for a later delete or save.
                            SetPageMode(PageMode.Edit, selectedProvider.ID);

                            // Add edit form
                            ProviderBag item = (ProviderBag)GetProviderType(selectedProvider.TypeID);
                            // The type lookup can miss, and then the form is appended without a
                            // control path.
                            string strAbsClientFile = (item != null ? item.VirtualASCXFilePath : null);
                            if (!string.IsNullOrEmpty(strAbsClientFile))
                                strAbsClientFile = ResolveUrl(strAbsClientFile);

                            AppendEditProviderForm(strAbsClientFile, selectedProvider);
                        }
                        break;
                    case ("MoveUpProvider"):
                        // For move up and move down, the argument is the route ID set in
                        // RowDataBound. IDs of 0 or less are ignored.
                        int iProviderID = Convert.ToInt32(e.CommandArgument);
                        if (iProviderID > 0)
                        {
                            MoveUpProvider(iProviderID);

                            // Reload the route overview page.
                            BindRoutesToGrid();                            
                        }
                        break;
                    case ("MoveDownProvider"):
                        iProviderID = Convert.ToInt32(e.CommandArgument);
                        if (iProviderID > 0)
                        {
                            MoveDownProvider(iProviderID);

                            // Reload the route overview page.
                            BindRoutesToGrid();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                nlog.ErrorException(ex.GetType().ToString(), ex);
                nlog.Error("Error initializing the provider edit form. Message: {0}", ex.Message);

                ShowError(ex);
            }
        }

        /// <summary>
        /// Binds data to the grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewProviders_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows carry no provider bag.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                ProviderBag providerBag = (ProviderBag)e.Row.DataItem;

                ((Button)e.Row.FindControl("ButtonEdit")).CommandArgument = e.Row.RowIndex.ToString();
                ((Button)e.Row.FindControl("ButtonMoveUp")).CommandArgument = providerBag.ID.ToString();
                ((Button)e.Row.FindControl("ButtonMoveDown")).CommandArgument = providerBag.ID.ToString();
                // The toggle carries the route ID and its current Enabled flag. ButtonOnOff_Click
                // reads both on the click.
                SliderButton button = (SliderButton)e.Row.FindControl("ButtonOnOff");
                button.Value = providerBag.ID;                
                SliderButton sbToggleButton = ((SliderButton)e.Row.FindControl("ButtonOnOff"));
                sbToggleButton.Value = providerBag.ID;
                sbToggleButton.Status = providerBag.Enabled;
            }
        }

        /// <summary>
        /// Runs when the On/Off button of a provider is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>This button is generated at run-time and can't be accessed via the parent page.</remarks>
        protected void ButtonOnOff_Click(object sender, EventArgs e)
        {
            try
            {
                SliderButton button = (SliderButton)sender;
                // Status is the state when the row was bound. True means the route is running, so
                // the click stops it, and false means it starts it.
                bool bStatus = button.Status;

                int id = button.Value;

                if (bStatus)
                {
                    // Stop the provider.
                    StopProviderCmdBuilder cmdBuilder = new StopProviderCmdBuilder(id);
                    this.ExecuteCmd(cmdBuilder);
                }
                else
                {
                    // Start the provider.
                    StartProviderCmdBuilder builder = new StartProviderCmdBuilder(id);
                    this.ExecuteCmd(builder);
                }

                // Reload the route overview page.
                BindRoutesToGrid();
            }
            catch (Exception ex)
            {
                nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the Cancel click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonCancel_Click(object sender, EventArgs e)
        {
            SetPageMode(PageMode.List);            
        }

        /// <summary>
        /// Handles the Save click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>Validation has already been run and all fields are OK.</remarks>
        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty panel means no details form is loaded, and then nothing is saved.
                if (PanelEditProvider.Controls.Count > 0)
                {
                    IProviderFormControl<T> form = FindProviderForm(PanelEditProvider);

                    // Make sure we are not going to save default values.
                    T bag = form.ToProvider();

                    // A null bag from the form means nothing is saved, and the page stays in edit
                    // mode.
                    if (bag != null)
                    {
                        // The mode is switched only after the save command returns. If it throws,
                        // the form stays open and the error is shown.
                        SaveProvider(bag);
                        // Change page mode to List.
                        SetPageMode(PageMode.List);
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.ErrorException(ex.GetType().ToString(), ex);
                nlog.Error("Error saving provider configuration. Message: {0}", ex.Message);
                
                ShowError(ex);
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Saves the specified provider.
        /// </summary>
        /// <param name="pBag"></param>
        protected void SaveProvider(T pBag)
        {
            if (pBag != null)
            {
                this.ExecuteCmd(GetSaveProviderCommand(pBag));
            }
        }

        /// <summary>
        /// Deletes the specified provider.
        /// </summary>
        /// <param name="iProviderID"></param>
        protected void DeleteProvider(int iProviderID)
        {
            this.ExecuteCmd(GetDeleteProviderCommand(iProviderID));
        }

        /// <summary>
        /// Moves the specifed provider down in the priority list.
        /// </summary>
        /// <param name="iProviderID"></param>
        protected void MoveDownProvider(int iProviderID)
        {
            this.ExecuteCmd(GetMoveDownProviderCommand(iProviderID));
        }

        /// <summary>
        /// Moves the specified provider up in the priority list.
        /// </summary>
        /// <param name="iProviderID"></param>
        protected void MoveUpProvider(int iProviderID)
        {
            this.ExecuteCmd(GetMoveUpProviderCommand(iProviderID));
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns a list of all application tags tagged with ApplicationBag.
        /// </summary>
        protected List<KeyValuePair<int, string>> ApplicationTags
        {
            get
            {
                // The tag list is cached in view state under a key specific to this control, so
                // the application reader and tag manager are queried once per page session.
                List<KeyValuePair<int, string>> arrAppTagKeyValues =
                    this.ViewState[this.ID + "_application_tags"] as List<KeyValuePair<int, string>>;
                if (arrAppTagKeyValues == null)
                {
                    arrAppTagKeyValues = new List<KeyValuePair<int, string>>();

                    // Find the SiteAdminApplication id
                    ApplicationReader reader = new ApplicationReader();
                    List<ApplicationBag> arrApplications = new List<ApplicationBag>(
                        reader.GetByBOType("WelmeRel.SiteAdminApplication.SiteAdminApplication"));

                    // If no SiteAdminApplication exists, an empty list is cached, and
                    // ViewApplicationTags shows "All" for every route.
                    if (arrApplications.Count > 0)
                    {
                        // Get list of Applications tags.
                        ApplicationBag appBag = arrApplications[0];

                        ApplicationTagManager appTagsManager = new ApplicationTagManager();
                        ApplicationTag[] appltags = appTagsManager.GetApplicationTags(appBag.ID);

                        foreach (ApplicationTag tag in appltags)
                        {
                            arrAppTagKeyValues.Add(new KeyValuePair<int, string>(tag.ID, tag.Name));
                        }
                    }

                    // Save to view state.
                    this.ViewState[this.ID + "_application_tags"] = arrAppTagKeyValues;
                }

                return arrAppTagKeyValues;
            }
        }

        /// <summary>
        /// Gets or sets the provider ID.
        /// </summary>
        public int ProviderID
        {
            get
            {
                // The default is 0 when no route has been put into Edit mode. Page_Load uses this
                // 0 to skip deleting.
                object oValue = this.ViewState[this.ID + "ProviderID"];
                if (oValue != null)
                    return (int)oValue;
                else
                    return 0;
            }
            set
            {
                this.ViewState[this.ID + "ProviderID"] = value;
            }
        }

        /// <summary>
        /// Gets a list of all available message provider types.
        /// </summary>
        protected List<T> ProviderTypes
        {
            get
            {
                // Read from the server once, then kept in view state. The bags must therefore be
                // serializable.
                List<T> arrProviderTypes = this.ViewState[this.ID + "_message_provider_types"] as List<T>;

                if (arrProviderTypes == null)
                {
                    arrProviderTypes = new List<T>();
                    GenericCmd ret = this.ExecuteCmd(GetProvidersTypesCommand());

                    TableCmdBuilder cmdBuilder = new TableCmdBuilder(ret);
                    
                    foreach (FRROW frRow in cmdBuilder.GetRows())
                    {
                        arrProviderTypes.Add(ConvertRowToProviderBag(frRow));
                    }

                    // Sort by type description
                    arrProviderTypes.Sort(delegate(T bag1, T bag2) { return ParseBOType(bag1.BoType).CompareTo(ParseBOType(bag2.BoType)); });

                    // Save to view state
                    this.ViewState[this.ID + "_message_provider_types"] = arrProviderTypes;
                }

                return arrProviderTypes;
            }
        }

        /// <summary>
        /// Gets an array of cached routes.
        /// </summary>
        protected List<T> RoutesCache
        {
            // Returns null until BindRoutesToGrid has run at least once.
            get { return this.ViewState[this.ID + "_routes_cache"] as List<T>; }
            set { this.ViewState[this.ID + "_routes_cache"] = value; }
        }

        #endregion

        #region ViewState
        /// <summary>
        /// Saves the state of the view.
        /// </summary>
        /// <returns></returns>
        protected override object SaveViewState()
        {
            // The state is wrapped as [form ID, base state] so that the dynamically loaded details
            // form can be recreated before its own state is restored.
            if (this.Visible && PanelEditProvider != null)
            {
                object[] arrState = new object[2];
                if (PanelEditProvider.Controls.Count > 0)
                {
                    IProviderFormControl<T> pfControl = FindProviderForm(PanelEditProvider);
                    if (pfControl != null)
                    {
                        // Slot 0 stays null when no form is found, and then CreateChildControls
                        // recreates nothing.
                        arrState[0] = pfControl.ID;
                    }
                }

                // Store the base view state object.
                arrState[1] = base.SaveViewState();

                return arrState;
            }
            else
            {
                // lets ASP.NET decide.
                return base.SaveViewState();
            }
        }

        /// <summary>
        /// Loads the state of the view.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void LoadViewState(object savedState)
        {
            // Only the two-element array from SaveViewState is unwrapped. Any other shape goes
            // straight to the base.
            if (savedState is object[] && ((object[])savedState).Length == 2)
            {
                object[] arrState = (object[])savedState;
                m_strMPControlViewStateID = arrState[0] as string;

                // Initialize the base viewstate object.
                base.LoadViewState(arrState[1]);
            }
            else
            {
                // lets ASP.NET handle it.
                base.LoadViewState(savedState);
            }
        }
        
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Manual loading of message provider when doing postbacks.
            if (m_strMPControlViewStateID != null && PanelEditProvider != null)
            {
                // The saved control ID is split on "_", and its first part is passed to
                // AppendEditProviderForm with a null bag. For example, "abc_1" gives "abc".
                string[] arrProviderIDs = m_strMPControlViewStateID.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);

                // Init object.
                AppendEditProviderForm(arrProviderIDs[0], null);
            }
        } 
        #endregion

        #region Helper Methods

        /// <summary>
        /// Used to set the mode of the control.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="arrArguments"></param>
        protected void SetPageMode(PageMode mode, params object[] arrArguments)
        {
            // Set mode
            m_pageMode = mode;

            // Update the UI.
            switch (mode)
            {
                case (PageMode.List):
                    PanelSelectProvider.Visible = true;
                    // Clears the selection so that the next choice of the same type still raises
                    // SelectedIndexChanged.
                    DropDownListProvider.SelectedIndex = -1;
                    MultiViewProviders.SetActiveView(ViewListProviders);
                    BindRoutesToGrid();
                    break;
                case (PageMode.New):
                    PanelSelectProvider.Visible = false;
                    MultiViewProviders.SetActiveView(ViewEditProviders);
                    ButtonDelete.Visible = false;
                    break;
                case (PageMode.Edit):
                    int iProviderID = 0;
                    // Edit needs the route ID as its first argument, either an int or a string of
                    // digits.
                    if (arrArguments == null || arrArguments.Length == 0)
                    {
                        throw new ArgumentNullException("Provider ID is missing!");                        
                    }

                    if (!int.TryParse(arrArguments[0].ToString(), out iProviderID))
                    {
                        throw new ArgumentNullException("Provider ID is expected to be an integer value!");
                    }

                    this.ProviderID = iProviderID;

                    PanelSelectProvider.Visible = false;
                    MultiViewProviders.SetActiveView(ViewEditProviders);
                    ButtonDelete.Visible = true;
                    break;
                default:
                    break;
            }

            // Fire event
            if (PageModeChanged != null)
                PageModeChanged(m_pageMode);
        }

        /// <summary>
        /// Used to show an error message.
        /// </summary>
        /// <param name="ex"></param>
        protected void ShowError(Exception ex)
        {
            ShowError(ex.Message);
        }

        /// <summary>
        /// Used to show an error message.
        /// </summary>
        /// <param name="strErrorMessage"></param>
        protected void ShowError(string strErrorMessage)
        {
            ErrorMessagePanel.Visible = true;
            ErrorLabel.Text = strErrorMessage;
        }

        /// <summary>
        /// Used for parsing fully qualified provider names.
        /// </summary>
        /// <param name="strBOType"></param>
        /// <returns></returns>
        protected string ParseBOType(string strBOType)
        {
            string result = "";
            if (strBOType != null)
            {
                string[] arrStrings = strBOType.Split(new Char[] { '.' });
                // Split always returns at least one element, so a name with no dots is returned
                // whole. An empty string gives "".
                if (arrStrings.Length > 0)
                {
                    result = arrStrings[arrStrings.Length - 1];
                }
            }

            return result;
        }

        /// <summary>
        /// Used to for formatting the application tags before they are displayed.
        /// </summary>
        /// <param name="arrApplicationTags"></param>
        /// <returns></returns>
        protected string ViewApplicationTags(int[] arrApplicationTags)
        {
            List<string> arrResult = new List<string>();

            if (arrApplicationTags != null)
            {
                foreach (int iApplicationTagID in arrApplicationTags)
                {
                    // An ID with no matching tag returns a default pair whose Value is null. Join
                    // renders that as an empty entry.
                    KeyValuePair<int, string> tag = ApplicationTags.Find(
                        delegate(KeyValuePair<int, string> at)
                            {
                                return at.Key == iApplicationTagID;
                            });

                    arrResult.Add(tag.Value);
                }
            }

            string strResult = string.Join("; ", arrResult.ToArray());
            
            // Crop the string if too long.
            if (!string.IsNullOrEmpty(strResult) && strResult.Length > 30)
            {
                strResult = strResult.Substring(0, 30) + "...";
            }
            
            // No tags at all, or only unmatched ones, is shown as "All".
            return (string.IsNullOrEmpty(strResult) ? "All" : strResult);
        }

        /// <summary>
        /// Used for loading controls by their virtual path.
        /// </summary>
        /// <param name="strVirtualPath"></param>
        /// <returns></returns>
        protected Privitix.Web.UI.UserControlBase LoadProviderForm(string strVirtualPath)
        {
            Privitix.Web.UI.UserControlBase form = null;

            try
            {
                 // Returns null if the control loads but does not derive from UserControlBase.
                 form = LoadControl(strVirtualPath) as Privitix.Web.UI.UserControlBase;
            }
            catch (Exception ex)
            {
                nlog.ErrorException(ex.GetType().ToString(), ex);
                nlog.Error("Could not load control on virtual path: {0}.  Message = {1}", strVirtualPath, ex.Message);
                if (ex.InnerException != null)
                    nlog.Error("InnerException: {0}", ex.InnerException.Message);
                throw ex;
            }

            return form;
        }

        /// <summary>
        /// Recursive search for a IMessageProviderForm.  The first occurence, if any, will be returned.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        protected IProviderFormControl<T> FindProviderForm(Control control)
        {
            // A depth-first search that returns the first match and checks the given control
            // itself first. It returns null if nothing in the subtree matches.
            if (control is IProviderFormControl<T>)
            {
                return control as IProviderFormControl<T>;
            }
            else
            {
                foreach (Control ctrl in control.Controls)
                {
                    // Recursivly search for the message provider type in this subtree
                    IProviderFormControl<T> form = FindProviderForm(ctrl);
                    if (form != null)
                        return form;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the message provider type with specified id.
        /// </summary>
        /// <param name="iMessageProviderTypeID"></param>
        /// <returns></returns>
        protected T GetProviderType(int iMessageProviderTypeID)
        {
            foreach (T providerType in ProviderTypes)
            {
                if (providerType.TypeID == iMessageProviderTypeID)
                {
                    return providerType;
                }
            }

            // Returns null for reference types when no type has this ID. Callers check for null.
            return default(T);
        }

        /// <summary>
        /// Executes the specifed command.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected GenericCmd ExecuteCmd(FRCMD cmd)
        {
            // Get from web.config.
            string strServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            // Falls back to localhost and port 30175 when the settings are missing, and also when
            // NmeaPort is not a number.
            if (strServiceAddress == null)
                strServiceAddress = "localhost";

            int iWelmerelPort = 0;
            if (!Int32.TryParse(ConfigurationManager.AppSettings["NmeaPort"], out iWelmerelPort))
                iWelmerelPort = 30175;


            // Send command to server.
            WelmeRelClientCmd client = new WelmeRelClientCmd(strServiceAddress, iWelmerelPort);
            // Every command opens its own connection as the system user and closes it afterwards,
            // so no connection is kept between calls.
            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            GenericCmd ret = client.CmdToServer(cmd);
            client.Disconnect();

            return ret;            
        }

        /// <summary>
        /// Returns the integer value of the given field.
        /// </summary>
        /// <param name="frRow"></param>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected int GetRowIntegerValue(FRROW frRow, string strFieldName)
        {
            // An empty or missing field is read as 0. Any other non-numeric text throws a
            // FormatException from int.Parse.
            return string.IsNullOrEmpty(frRow.GetField(strFieldName)) ? 0 : int.Parse(frRow.GetField(strFieldName));
        }

        /// <summary>
        /// Returns the integer value of the given field.
        /// </summary>
        /// <param name="frRow"></param>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected long GetRowLongValue(FRROW frRow, string strFieldName)
        {
            return string.IsNullOrEmpty(frRow.GetField(strFieldName)) ? 0 : long.Parse(frRow.GetField(strFieldName));
        }

        /// <summary>
        /// Returns the boolean value of the given field.
        /// </summary>
        /// <param name="frRow"></param>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected bool GetRowBooleanValue(FRROW frRow, string strFieldName)
        {
            // An empty field is read as false rather than going through FRVAL.
            return string.IsNullOrEmpty(frRow.GetField(strFieldName)) 
                ? false : (bool)FRVAL.ToValue(frRow.GetField(strFieldName), typeof(bool));
        }

        /// <summary>
        /// Returns the msisdn value of the given field.
        /// </summary>
        /// <param name="frRow"></param>
        /// <param name="strFieldName"></param>
        /// <returns></returns>
        protected MSISDN GetRowMSISDNValue(FRROW frRow, string strFieldName)
        {
            // An empty field gives MSISDN.Empty. Other text goes to MSISDN.Parse.
            return string.IsNullOrEmpty(frRow.GetField(strFieldName)) ? MSISDN.Empty : MSISDN.Parse(frRow.GetField(strFieldName));
        } 
        #endregion
    }
}
