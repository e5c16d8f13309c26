/*
 * Runs a wizard that applies one batch operation to many applications at once. Step 0 picks the
 * operation (set properties, enable or disable features, or synchronize from a template). Step 1
 * collects the property values, feature checkboxes or template that go with it, and step 2 picks
 * the target applications. Next-button handlers validate each step and cancel the move on bad
 * input, while ActiveStepChanged binds the controls of the step being entered. Finish packs the
 * selection into a BatchEditApplicationCmdBuilder, sends it to the server, and keeps the returned
 * queue item ID in view state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Privitix.Directory.Security;
using Privitix.Web.UI;
using Privitix.Web;
using WelmeRel.Client;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Batch;
using WelmeRel.Online.Batch.Command;
using WelmeRel.SiteAdmin;
using WelmeRel.SiteAdmin.WebUI;
using WelmeRel.SiteAdmin.WebUI.Controls;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
	/// <summary>
	/// The selection caches below are instance fields, so they are rebuilt from posted control
	/// state on every request.
	/// </summary>
	public class ApplicationsBatch : UserControlBase, ILayoutContentV2
	{
		protected PlaceHolder PlaceHolderApplicationsBatch;
		protected Wizard wizBatch;
		protected RadioButtonList rblOperation;
		protected MultiView mvBatch;
		protected View mvBatchProperties;
		protected ApplicationPropertiesControl ApplicationProperties;
		protected LocalizationControl Localization;
		protected AutoLogoutControl AutoLogoutControl;
		protected ApplicationQuotasControl QuotaControl;
		protected View mvBatchFeatures;
		protected Literal lFeaturesHeader;
		protected Repeater RepeaterCore;
		protected HtmlGenericControl PlaceHolderPlugins;
		protected Repeater RepeaterPlugins;
		protected View mvBatchSynchronize;
		protected DropDownList ddlTemplates;
		protected Repeater rApplications;
		protected Button ButtonIsUpdating;

		#region ILayoutContentV2 Members

		/// <summary>
		/// Runs the privilege check only on the first load. The placeholder is made visible only
		/// when the check passes; if it fails, the wizard stays hidden and the error message is
		/// shown instead.
		/// </summary>
		public void OnLoaded(bool bIsPostBack)
		{
			if (!bIsPostBack)
			{
				try
				{
					Privitix.Directory.Session.CurrentSession.AssertApplicationPrivileges("_EditApplication");

					this.PlaceHolderApplicationsBatch.Visible = true;
				}
				catch (Privitix.Directory.Security.AuthorizationException ex)
				{
					this.SiteAdmin.TriggerError(ex.Message);
				}
			}
		}

		/// <summary>
		/// Ignores the page and arguments and uses the same first-load logic as the single-argument
		/// overload.
		/// </summary>
		public void OnLoaded(bool bIsPostback, PageBase page, NameValueCollection args)
		{
			OnLoaded(bIsPostback);
		}

		public void OnUnload()
		{
		}

		#endregion

		protected SiteAdmin SiteAdmin
		{
			get { return (SiteAdmin)Page; }
		}

		NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		#region wizBatch

		/// <summary>
		/// Set by the Previous handler and cleared by the Next handler, which run before
		/// ActiveStepChanged in the same postback. Going back therefore skips re-initialization, so
		/// the values already entered on the earlier step are not reset.
		/// </summary>
		bool m_bPrevious = false;
		
		/// <summary>
		/// Binds the controls of the step being entered, only when moving forward. An unknown
		/// operation at step 1 sends the wizard back to step 0.
		/// </summary>
		protected void wizBatch_ActiveStepChanged(object sender, EventArgs e)
		{
			if (!m_bPrevious)
			{
				if (this.wizBatch.ActiveStepIndex == 1)	//	Choose Properties/Features, depending on selected operation
				{
					switch (Operation)
					{
						case WelmeRel.Online.Batch.Operation.Properties:
							m_InitProperties();
							break;
						case WelmeRel.Online.Batch.Operation.EnableFeatures:
							m_InitFeatures("Enable Features/Privileges");
							break;
						case WelmeRel.Online.Batch.Operation.DisableFeatures:
							m_InitFeatures("Disable Features/Privileges");
							break;
						case WelmeRel.Online.Batch.Operation.Synchronize:
							m_InitSynchronize();
							break;
						default:
							this.wizBatch.ActiveStepIndex = 0;
							this.SiteAdmin.TriggerError("Invalid operation.");
							break;
					}
				}
				else if (this.wizBatch.ActiveStepIndex == 2)	//	Applications
				{
					m_InitApplications();
				}

			}
		}

		protected void wizBatch_PreviousButtonClick(object sender, WizardNavigationEventArgs e)
		{
			m_bPrevious = true;
		}

		/// <summary>
		/// Validates the step being left, and sets e.Cancel to keep the wizard on that step when
		/// something is missing. At step 0, the operation also chooses which MultiView pane step 1
		/// shows.
		/// </summary>
		protected void wizBatch_NextButtonClick(object sender, WizardNavigationEventArgs e)
		{
			m_bPrevious = false;

			if (e.CurrentStepIndex == 0)	//	Select operation
			{
				switch (Operation)
				{
					case WelmeRel.Online.Batch.Operation.Properties:
						this.mvBatch.SetActiveView(this.mvBatchProperties);
						break;
					case WelmeRel.Online.Batch.Operation.EnableFeatures:
					case WelmeRel.Online.Batch.Operation.DisableFeatures:
						this.mvBatch.SetActiveView(this.mvBatchFeatures);
						break;
					case WelmeRel.Online.Batch.Operation.Synchronize:
						this.mvBatch.SetActiveView(this.mvBatchSynchronize);
						break;
					default:
						e.Cancel = true;
						this.SiteAdmin.TriggerError("Please select an operation.");
						break;
				}
			}
			else if (e.CurrentStepIndex == 1)	//	Select properties/features (depending on operation)
			{
				switch (Operation)
				{
					case WelmeRel.Online.Batch.Operation.Properties:
						if (this.SelectedProperties.Count < 1)
						{
							e.Cancel = true;
							this.SiteAdmin.TriggerError("No properties selected.");
						}
						else
						{

							// Only QuotaControl is run through the validator. Any error blocks
							// leaving step 1 even though properties were selected.
							List<Privitix.Validation.ValidationError> lErrors = new List<Privitix.Validation.ValidationError>();
							Privitix.Validation.Validator validator = new Privitix.Validation.Validator();

							lErrors.AddRange(validator.Validate(QuotaControl));

							if (lErrors.Count > 0)
							{
								e.Cancel = true;
								this.SiteAdmin.TriggerError("Errors is form, please review the form and try again.");
							}
						}
						break;
					case WelmeRel.Online.Batch.Operation.EnableFeatures:
					case WelmeRel.Online.Batch.Operation.DisableFeatures:
						if (this.SelectedFeatures.Count < 1)
						{
							e.Cancel = true;
							this.SiteAdmin.TriggerError("No features selected.");
						}
						break;
				}
			}
			else if (e.CurrentStepIndex == 2)	//	Applications
			{
				if (this.SelectedApplications.Count < 1)
				{
					e.Cancel = true;
					this.SiteAdmin.TriggerError("Please select at least one application.");
				}
			}
		}

		/// <summary>
		/// Checks the privilege again because Finish is a separate postback. Any exception,
		/// including a failed privilege check or a server error, cancels the finish and shows the
		/// message.
		/// </summary>
		protected void wizBatch_FinishButtonClick(object sender, WizardNavigationEventArgs e)
		{
			try
			{
				Privitix.Directory.Session.CurrentSession.AssertApplicationPrivileges("_EditApplication");

				BatchEditApplicationCmdBuilder cmdBuilder = null;

				switch (Operation)
				{
					case WelmeRel.Online.Batch.Operation.Properties:
						// Removes every occurrence of "SiteAdmin" from the resolved base URL. For
						// example, a base ending in "/SiteAdmin/" becomes one ending in "//".
						string strBaseUrl = Url.ResolveApplicationBaseUrl(HttpContext.Current).Replace("SiteAdmin", "");
						cmdBuilder = new BatchEditApplicationCmdBuilder(this.Operation, this.SelectedApplications, this.SelectedProperties, strBaseUrl);
						break;
					case WelmeRel.Online.Batch.Operation.EnableFeatures:
					case WelmeRel.Online.Batch.Operation.DisableFeatures:
						cmdBuilder = new BatchEditApplicationCmdBuilder(this.Operation, this.SelectedApplications, this.SelectedFeatures);
						break;
					case WelmeRel.Online.Batch.Operation.Synchronize:
						cmdBuilder = new BatchEditApplicationCmdBuilder(this.Operation, this.SelectedApplications, this.SelectedTemplateID);
						break;
				}

				// cmdBuilder stays null only when Operation matched none of the four cases, for
				// example when nothing was selected.
				if (cmdBuilder != null)
				{
					WelmeRelClientTrust cs = new WelmeRelClientTrust();
					cs.ConnectTrusted();

					Privitix.Nmea.Command.GenericCmd cmdAnswer = cs.CmdToServer((Privitix.Nmea.FRCMD)cmdBuilder);

					cs.Disconnect();
					// The first parameter of the server's answer is read as the queue item ID,
					// which QueueItemID keeps in view state across later postbacks.
					this.QueueItemID = Convert.ToInt64(cmdAnswer.GetParameter(0));
					this.SiteAdmin.TriggerInfo("Updating... This page will be refreshed automatically when done. Leaving this page will not interrupt the update.");
				}
				else
				{
					e.Cancel = true;
					this.SiteAdmin.TriggerError("An unknown error occurred.");
				}
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				this.SiteAdmin.TriggerError(ex.Message);
			}
		}

		#endregion

		#region Operation

		protected Operation Operation	//Get by selection in wizard
		{
			get
			{
				// An empty selection maps to -1, which matches no case, so every switch on
				// Operation falls to its default branch or does nothing.
				return String.IsNullOrEmpty(this.rblOperation.SelectedValue) ? (Operation)(-1) : (Operation)Enum.Parse(typeof(Operation), this.rblOperation.SelectedValue) ;
			}
		}
		#endregion

		#region UpdateProperties

		

		/// <summary>
		/// Inits each properties control with null to not preselect any value
		/// </summary>
		private void m_InitProperties()
		{		
			// Each control gets InitControl first and then InitBatch. The quota control is started
			// with 0 instead of null.
			this.ApplicationProperties.InitControl();
			this.ApplicationProperties.InitBatch();

			this.Localization.InitControl(null);
			this.Localization.InitBatch();

			this.AutoLogoutControl.InitControl(null);
			this.AutoLogoutControl.InitBatch();

			QuotaControl.InitControl(0);
			QuotaControl.InitBatch();
		}

		/// <summary>
		/// Built fresh on every read from the controls' Update flags, so only the properties the
		/// user ticked are sent. Keys are the property names expected downstream, for example
		/// "MaxUsers" mapped to the entered number.
		/// </summary>
		protected Dictionary<string, object> SelectedProperties
		{
			get
			{
				Dictionary<string, object> dic = new Dictionary<string, object>();

				//Add properties depending on which properties the user selects to update

				#region Application Properties
				if (this.ApplicationProperties.UpdateExpire)
				{
					dic.Add("Expire", this.ApplicationProperties.ExpireUTC.Ticks);	//Save value in ticks for Reflection purpose
				}
				if (this.ApplicationProperties.UpdateMaxUsers)
				{
					dic.Add("MaxUsers", this.ApplicationProperties.MaxUsers);
				}
				if (this.ApplicationProperties.UpdatePasswordExpire)
				{
					dic.Add("PasswordExpiresDays", this.ApplicationProperties.PasswordExpiresDays);
				}
				if (this.ApplicationProperties.UpdateLogoutURL)
				{
					dic.Add("LogoutURL", this.ApplicationProperties.LogoutURL);
				}
				if (this.ApplicationProperties.UpdateLiveData)
				{
					dic.Add("LiveData", this.ApplicationProperties.LiveData);
					// OverrideLiveData is added only when live data is being updated and the
					// override is true, so a false override is never sent.
					if (this.ApplicationProperties.OverrideLiveData)
					{
						dic.Add("OverrideLiveData", this.ApplicationProperties.OverrideLiveData);
					}

				}
				#endregion

				#region Localization
				if (this.Localization.UpdateLanguage)
				{
					dic.Add("Language", this.Localization.Language);
				}
				if (this.Localization.UpdateMeasurement)
				{
					dic.Add("Measurement", this.Localization.Measurement);
				}
				if (this.Localization.UpdateTimeZone)
				{
					dic.Add("TimeZone", this.Localization.TimeZone);
				}
				if (this.Localization.UpdateCulture)
				{
					dic.Add("Culture", this.Localization.Culture);
				}
				if (this.Localization.UpdatePaperSize)
				{
					dic.Add("PaperSize", this.Localization.PaperSize);
				}
				if (this.Localization.UpdateMapLanguage)
				{
					dic.Add("MapLanguage", this.Localization.MapLanguage);
				}
				if (this.Localization.UpdateGeocoder)
				{
					dic.Add("GeocoderID", this.Localization.GeocoderID);
				}
				if (this.Localization.UpdateGeocoderLanguageKey)
				{
					dic.Add("GeocoderLanguageKey", this.Localization.GeocoderLanguageKey);
				}
				if (this.Localization.UpdateGeocoderAddressFormatTemplate)
				{
					dic.Add("GeocoderAddressFormatTemplate", this.Localization.GeocoderAddressFormatTemplate);
				}
				#endregion

				#region AutoLogoutControl
				if (this.AutoLogoutControl.UpdateAutoLogout)
				{
					dic.Add("AutoLogoutInterval", this.AutoLogoutControl.AutoLogoutInterval);
				}
				#endregion

				#region QuotaControl
				if (QuotaControl.UpdateEmailLimit)
				{
					dic.Add("EmailLimit", QuotaControl.EmailLimit);
				}
				if (QuotaControl.UpdateEmailLimitReset)
				{
					dic.Add("EmailLimitReset", QuotaControl.EmailLimitReset);
				}
				if (QuotaControl.UpdateSMSLimit)
				{
					dic.Add("SMSLimit", QuotaControl.SMSLimit);
				}
				if (QuotaControl.UpdateSMSLimitReset)
				{
					dic.Add("SMSLimitReset", QuotaControl.SMSLimitReset);
				}
				if (QuotaControl.UpdateEmailTo)
				{
					dic.Add("QuotaEmailTo", QuotaControl.EmailTo);
				}
				#endregion

				// Plugin properties from the localization and quota controls are merged in last. A
				// plugin key that repeats one already added makes Dictionary.Add throw.
				this.m_mergeDictionary(dic, this.Localization.GetBatchPluginProperties());
				this.m_mergeDictionary(dic, this.QuotaControl.GetBatchPluginProperties());

				return dic;
			}
		}

		/// <summary>
		/// Copies every pair from 'from' into 'to' with Add, so a duplicate key throws
		/// ArgumentException. A null 'from' adds nothing, while a null 'to' is rejected up front.
		/// </summary>
		private void m_mergeDictionary(Dictionary<string, object> to, IEnumerable<KeyValuePair<string, object>> from ) 
		{ 
			if (to == null)
				throw new ArgumentNullException("to");
			if(from != null)
			{
				foreach(KeyValuePair<string, object> v in from)
				{
					to.Add(v.Key, v.Value);
				}
			}
		}


		#endregion

		#region AddPrivilege/RemovePrivilege

		RoleManager m_roleMgr = new RoleManager(0, "WelmeRel.VehicleTracker.VehicleTrackerApplication");	//Do this so plugins can be fetched as well

		/// <summary>
		/// Lazily built by SelectedFeatures from the posted checkbox state and reused for the rest
		/// of the request.
		/// </summary>
		FeatureCollection m_selectedFeatures = null;

		/// <summary>
		/// Init the core and plugins repeaters
		/// </summary>
		/// <param name="strHeader"></param>
		private void m_InitFeatures(string strHeader)
		{
			this.lFeaturesHeader.Text = strHeader;
			this.Core_DataBind();
			this.Plugins_DataBind();
		}

		#region Core

		/// <summary>
		/// Binds one repeater item per core category. Core_DataBound then fills each item's
		/// privileges.
		/// </summary>
		protected void Core_DataBind()
		{
			List<string> lCoreCategories = this.m_roleMgr.GetCategories();
			this.RepeaterCore.DataSource = lCoreCategories;
			this.RepeaterCore.DataBind();
		}

		/// <summary>
		/// A category with no privileges has its whole placeholder hidden, so no empty heading is
		/// rendered.
		/// </summary>
		protected void Core_DataBound(object sender, RepeaterItemEventArgs e)
		{
			string strCategory = e.Item.DataItem.ToString();
			List<Privitix.Directory.Security.Privilege> lPrivileges = this.m_roleMgr.GetPrivilegesByCategory(strCategory);

			if (lPrivileges.Count > 0)
			{
				Repeater rPrivileges = e.Item.FindControl("RepeaterPrivileges") as Repeater;
				rPrivileges.DataSource = lPrivileges;
				rPrivileges.DataBind();
			}
			else
			{
				PlaceHolder placeholder = e.Item.FindControl("PlaceHolderCategory") as PlaceHolder;
				placeholder.Visible = false;
			}
		}

		protected void CorePrivileges_DataBound(object sender, RepeaterItemEventArgs e)
		{
			this.m_PrivilegesDataBind(e, null);
		}
		#endregion

		#region Plugins

		/// <summary>
		/// Hides the plugins section when there are no plugins, but still binds the repeater so its
		/// Items match the data.
		/// </summary>
		protected void Plugins_DataBind()
		{
			List<Privitix.IBORepresentation> lPlugins = this.m_roleMgr.GetPlugins();
			this.PlaceHolderPlugins.Visible = lPlugins.Count > 0;
			this.RepeaterPlugins.DataSource = lPlugins;
			this.RepeaterPlugins.DataBind();
		}

		protected void Plugins_DataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.DataItem is Privitix.IBORepresentation)
			{
				Privitix.IBORepresentation fiboPlugin = (Privitix.IBORepresentation)e.Item.DataItem;

				//Get features within the plugin
				List<Privitix.Directory.Security.Privilege> lPrivileges = this.m_roleMgr.GetPrivilegesByCategory(fiboPlugin.Name);

				//Get checkbox and set checked to false
				CheckBox checkBoxCategory = e.Item.FindControl("CheckBoxCategory") as CheckBox;
				// The category checkbox always starts unchecked, so the batch does not preselect
				// any plugin.
				checkBoxCategory.Checked = false;

				//Set icon for category to open or doc, open if we have any privilege to display
				HtmlGenericControl liCategory = e.Item.FindControl("liCategory") as HtmlGenericControl;
				liCategory.Attributes.Add("class", lPrivileges.Count > 0 ? "folder f-open" : "doc");

				//Get privileges within current plugin
				if (lPrivileges.Count > 0)
				{
					Repeater rPrivileges = e.Item.FindControl("RepeaterPrivileges") as Repeater;
					// The handler is attached before DataBind so that it fires for every privilege
					// item bound to this plugin's nested repeater.
					rPrivileges.ItemDataBound += delegate(object sender2, RepeaterItemEventArgs e2)
					{
						this.m_PrivilegesDataBind(e2, checkBoxCategory.Checked);
					};

					rPrivileges.DataSource = lPrivileges;
					rPrivileges.DataBind();
				}

			}
		}

		#endregion

		/// <summary>
		/// Sets the item's icon class from SupportInstanceLevelAccess and, when the role manager
		/// returns objects for the privilege, shows and binds the nested object list. Items whose
		/// checkbox or list element is missing are left untouched.
		/// </summary>
		private void m_PrivilegesDataBind(RepeaterItemEventArgs e, bool? bCategory)
		{
			if (e.Item.DataItem is Privitix.Directory.Security.Privilege)
			{
				Privitix.Directory.Security.Privilege priv = (Privitix.Directory.Security.Privilege)e.Item.DataItem;

				CheckBox checkBoxPrivilege = e.Item.FindControl("CheckBoxPrivilege") as CheckBox;
				HtmlGenericControl liPrivilege = e.Item.FindControl("liPrivilege") as HtmlGenericControl;

				if (checkBoxPrivilege != null && liPrivilege != null)
				{
					//set folder icon if privilege supporst instance level ie plugin instance id, else doc icon
					liPrivilege.Attributes.Add("class", priv.SupportInstanceLevelAccess ? "folder f-open" : "doc");

					//fetch plugins / objects
					List<Privitix.IBORepresentation> lObjects = this.m_roleMgr.GetObjects(priv);
					if (lObjects.Count > 0)
					{
						PlaceHolder placeHolderObjects = e.Item.FindControl("PlaceHolderObjects") as PlaceHolder;
						placeHolderObjects.Visible = true;

						Repeater rObjects = e.Item.FindControl("RepeaterObjects") as Repeater;
						rObjects.DataSource = lObjects;
						rObjects.DataBind();
					}
				}

			}
		}

		/// <summary>
		/// Walks the core repeater first and then the plugins repeater, all into the one shared
		/// m_selectedFeatures collection. The first read in a request builds the collection; later
		/// reads return the same instance.
		/// </summary>
		protected FeatureCollection SelectedFeatures
		{
		
			get
			{
				if (m_selectedFeatures == null)
				{
					m_selectedFeatures = new FeatureCollection();	
					
					//The core repeater
					foreach (RepeaterItem ri in this.RepeaterCore.Items)
					{
						this.m_GetSelectedFeatures(ri);
					}

					//The plugins repeater
					this.m_GetSelectedPlugins();
				}
				return m_selectedFeatures;
			}
		}

		/// <summary>
		/// Used for both core category items and plugin items, since both templates hold a
		/// RepeaterPrivileges. Privileges are looked up by the checkbox text, so that text must be
		/// the privilege name.
		/// </summary>
		private void m_GetSelectedFeatures(RepeaterItem ri)
		{
			//This method handles core items

			//get the child elements
			Repeater r = ri.FindControl("RepeaterPrivileges") as Repeater;

			//filter value for privileges
			bool bEnable = Operation == WelmeRel.Online.Batch.Operation.EnableFeatures;

			foreach (RepeaterItem ri2 in r.Items)
			{
				//only interested in the checkbox and privilege name
				CheckBox checkBoxPrivilege = ri2.FindControl("CheckBoxPrivilege") as CheckBox;
				Privitix.Directory.Security.Privilege priv = this.m_roleMgr.GetPrivilegeByName(checkBoxPrivilege.Text);

				//Set filter value for instance
				bool? bContains = null;
				if (checkBoxPrivilege.Checked)
				{
					bContains = bEnable;
				}

				Feature f = this.m_selectedFeatures.Add(priv, bContains);

				if (priv.SupportInstanceLevelAccess)
				{
					//check for child objects
					Repeater robjects = ri2.FindControl("RepeaterObjects") as Repeater;

					//check selected objects if they should be in or out of the feature instance collection
					foreach (RepeaterItem ri3 in robjects.Items)
					{
						CheckBox cbObject = ri3.FindControl("CheckBoxObject") as CheckBox;
						HiddenField hfObjectValue = ri3.FindControl("HiddenFieldObjectValue") as HiddenField;

						//Get the viewport object instance
						Privitix.IBORepresentation ibo = this.m_roleMgr.GetObjectByID(Convert.ToInt32(hfObjectValue.Value), priv);

						//only interested if the checkbox is checked
						if (ibo.ID > 0 && cbObject.Checked)
						{
							f.AddObject(ibo, bEnable);
						}
					}
				}

			}
		}

		//The plugins is child of _UsePlugin feature
		private void m_GetSelectedPlugins()
		{
			Privitix.Directory.Security.Privilege priv = m_roleMgr.GetPrivilegeByName("_UsePlugin");

			if (priv.ID > 0)
			{
				//Always true, or false
				Feature f = this.m_selectedFeatures.Add(priv, true);

				//if the main feature is disabled, all plugins should be disabled.
				bool bEnable = this.Operation == WelmeRel.Online.Batch.Operation.EnableFeatures;

				// Each checked plugin is added as an object of the _UsePlugin feature with the
				// operation's enable flag. Its own privileges are then collected through
				// m_GetSelectedFeatures whether or not the plugin box is checked.
				foreach (RepeaterItem ri in this.RepeaterPlugins.Items)
				{
					CheckBox cbCategory = ri.FindControl("CheckBoxCategory") as CheckBox;
					HiddenField hfCategoryValue = ri.FindControl("HiddenFieldCategoryValue") as HiddenField;

					Privitix.IBORepresentation fiboPlugin = this.m_roleMgr.GetPluginByID(Convert.ToInt32(hfCategoryValue.Value));

					if (fiboPlugin.ID > 0 && cbCategory.Checked)
					{
						f.AddObject(fiboPlugin, bEnable);
					}

					//Get features
					this.m_GetSelectedFeatures(ri);
				}
			}
		}


		#endregion

		#region Synchronize

		/// <summary>
		/// Reads the template ID from the dropdown value, which m_InitSynchronize fills with the
		/// application ID as text. An empty selection gives 0.
		/// </summary>
		protected int SelectedTemplateID
		{
			get
			{
				return String.IsNullOrEmpty(this.ddlTemplates.SelectedValue) ? 0 : Convert.ToInt32(this.ddlTemplates.SelectedValue);
			}
		}
		private void m_InitSynchronize()
		{
			// The list is cleared first because this runs every time step 1 is entered going
			// forward, so entries are not doubled.
			this.ddlTemplates.Items.Clear();

			Privitix.Directory.ApplicationReader appReader = new Privitix.Directory.ApplicationReader();
			List<Privitix.Directory.ApplicationBag> lApps = new List<Privitix.Directory.ApplicationBag>(appReader.GetTemplates("WelmeRel.VehicleTracker.VehicleTrackerApplication"));
			// Templates are listed by name, ignoring case and culture.
			lApps.Sort(delegate(Privitix.Directory.ApplicationBag a, Privitix.Directory.ApplicationBag b)
			{
				return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
			});

			foreach (Privitix.Directory.ApplicationBag app in lApps)
			{
				this.ddlTemplates.Items.Add(new ListItem(app.Name, app.ID.ToString()));
			}
		}
		#endregion

		#region Applications

		/// <summary>
		/// Loads every application once per request. It drops SiteAdminApplication entries and any
		/// application for which the tagged "_EditApplication" check fails, then sorts the rest by
		/// name, ignoring case.
		/// </summary>
		protected List<Privitix.Directory.ApplicationBag> Applications
		{
			get
			{
				if (m_lstApplications == null)
				{
					Privitix.Directory.ApplicationReader appReader = new Privitix.Directory.ApplicationReader();
					m_lstApplications = new List<Privitix.Directory.ApplicationBag>(appReader.GetAll(0, -1));
				
					m_lstApplications = this.m_lstApplications.FindAll(delegate(Privitix.Directory.ApplicationBag a)
					{
						return (
							String.Compare(a.BOType, typeof(WelmeRel.SiteAdminApplication.SiteAdminApplication).FullName, StringComparison.InvariantCultureIgnoreCase) != 0
							&& Privitix.Directory.ApplicationTagManager.CheckTaggedApplicationPrivilege("_EditApplication", a.ID, a.BOType)
						);
					});

					m_lstApplications.Sort(delegate(Privitix.Directory.ApplicationBag a, Privitix.Directory.ApplicationBag b)
					{
						return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
					});
				}

				return m_lstApplications;
			}
		}
		List<Privitix.Directory.ApplicationBag> m_lstApplications = null;

		/// <summary>
		/// Built from the posted checkboxes of the applications repeater. Each checked row's hidden
		/// ID is matched against Applications, so the order follows the repeater, which is sorted
		/// by name.
		/// </summary>
		protected List<Privitix.Directory.ApplicationBag> SelectedApplications
		{
			get
			{
				if (m_lstSelectedApplications == null)
				{
					m_lstSelectedApplications = new List<Privitix.Directory.ApplicationBag>();
					
					foreach (RepeaterItem ri in this.rApplications.Items)
					{
						CheckBox cbApplication = ri.FindControl("cbApplication") as CheckBox;
						HiddenField hfApplication = ri.FindControl("hfApplication") as HiddenField;

						if (cbApplication.Checked)
						{
							int iApplicationID = Convert.ToInt32(hfApplication.Value);
							Privitix.Directory.ApplicationBag appBag = Applications.Find(delegate(Privitix.Directory.ApplicationBag a) { return a.ID == iApplicationID; });

							m_lstSelectedApplications.Add(appBag);
						}
					}
				}

				return m_lstSelectedApplications;
			}
		}
		List<Privitix.Directory.ApplicationBag> m_lstSelectedApplications = null;

		private void m_InitApplications()
		{
			this.rApplications.DataSource = this.Applications;
			this.rApplications.DataBind();
		}

		/// <summary>
		/// The clicked LinkButton sits in the same repeater item as the hidden ID, the summary
		/// repeater and the empty marker, so those are found through its parent. The preview is
		/// built for that one application only.
		/// </summary>
		protected void rApplications_Click(object sender, EventArgs e)
		{
			LinkButton btn = sender as LinkButton;
			Control containerControl = btn.Parent;

			HiddenField hfApplication = containerControl.FindControl("hfApplication") as HiddenField;
			Repeater rSummary = containerControl.FindControl("rSummary") as Repeater;
			Control liEmpty = containerControl.FindControl("liEmpty");

			List<string> lst = new List<string>();

			int iApplicationID = Convert.ToInt32(hfApplication.Value);
			Privitix.Directory.ApplicationBag app = this.Applications.Find(delegate(Privitix.Directory.ApplicationBag a) { return a.ID == iApplicationID; });

			switch (Operation)
			{
				case WelmeRel.Online.Batch.Operation.Properties:
					lst = this.m_GetPropertiesSummary(app);
					break;
				case WelmeRel.Online.Batch.Operation.EnableFeatures:
					// For EnableFeatures, bContains is false; for DisableFeatures, it is true.
					lst = this.m_GetFeaturesSummary(app, false, "Enable");
					break;
				case WelmeRel.Online.Batch.Operation.DisableFeatures:
					lst = this.m_GetFeaturesSummary(app, true, "Disable");
					break;
				case WelmeRel.Online.Batch.Operation.Synchronize:
					lst = this.m_GetSynchronizeSummary(app);
					break;
				default:
					this.SiteAdmin.TriggerError("Invalid operation.");
					break;
			}

			// An empty list, including the default case for an unknown operation, shows the empty
			// marker instead of a summary.
			if (lst.Count > 0)
			{
				rSummary.DataSource = lst;
				rSummary.DataBind();
				liEmpty.Visible = false;
			}
			else
			{
				liEmpty.Visible = true;
			}
		}

		/// <summary>
		/// Turns each selected property into a "Key = value" line, for example "MaxUsers = 50". A
		/// null value prints as empty.
		/// </summary>
		private List<string> m_GetPropertiesSummary(Privitix.Directory.ApplicationBag app)
		{
			List<string> lst = new List<string>();

			foreach (KeyValuePair<string, object> kvp in SelectedProperties)
			{
				string strKey = kvp.Key;
				string strValue = string.Empty;

				//Handle special case for ticks for Expire property
				if (strKey.Equals("Expire", StringComparison.InvariantCultureIgnoreCase))
				{
					// Expire holds ticks, which are turned back into a UTC date and printed with
					// the invariant short date pattern (month/day/year).
					long lTicks = Convert.ToInt64(kvp.Value);
					strValue = new DateTime(lTicks, DateTimeKind.Utc).ToString("d", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);

				}
				else
				{
					strValue = kvp.Value != null ? kvp.Value.ToString() : string.Empty;
				}

				lst.Add(strKey + " = " + strValue);
			}

			return lst;
		}

		/// <summary>
		/// Simulates the diff algorithm for applications to handle indication for newly created users
		/// </summary>
		/// <param name="app"></param>
		/// <param name="bContains">True usually for remove cmd, false for add cmd</param>
		/// <param name="strLog"></param>
		/// <returns></returns>
		private List<string> m_GetFeaturesSummary(Privitix.Directory.ApplicationBag app, bool bContains, string strLog)
		{
			List<string> lst = new List<string>();

			try
			{
                // A role manager scoped to this application's ID works out the preview lines. Its
                // Diff is compared against the batch's selected features.
                Privitix.Directory.Security.RoleManager manager = new Privitix.Directory.Security.RoleManager(app.ID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");

            lst = manager.Diff(this.SelectedFeatures);
            }
            catch (Exception ex)
            {
                // On failure the error is shown and an empty list is returned, which the caller
                // displays as the empty marker.
                this.SiteAdmin.TriggerError("An error occurred: " + ex.Message);
            }

			return lst;
		}

		private List<string> m_GetSynchronizeSummary(Privitix.Directory.ApplicationBag app)
		{
			List<string> lst = new List<string>();

			try
			{
				// The template comes from the current dropdown selection. Both applications are
				// loaded as business objects by application ID and passed to the template
				// manager's Merge, and its returned lines form the summary.
				Privitix.Directory.Application fApp = (Privitix.Directory.Application)Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", SelectedTemplateID);
				Privitix.Directory.Application fAppToMerge = (Privitix.Directory.Application)Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", app.ID);

				Privitix.Templating.TemplateManager templateManager = new Privitix.Templating.TemplateManager();
				List<string> lUpdateInfo = templateManager.Merge(fApp, fAppToMerge, Guid.Empty, true);

				foreach (string strUpdateItem in lUpdateInfo)
				{
					lst.Add(strUpdateItem);
				}
			}
			catch (Exception ex)
			{
				this.SiteAdmin.TriggerError("An error occurred: " + ex.Message);
			}

			return lst;
		}

		#endregion

		#region Processing

		/// <summary>
		/// Stored in view state so it survives postbacks after Finish. Before a value is set,
		/// Convert.ToInt64 of the missing entry gives 0.
		/// </summary>
		protected long QueueItemID
		{
			get { return Convert.ToInt64(this.ViewState["QueueItemID"]); }
			set { this.ViewState["QueueItemID"] = value; }
		}

		/// <summary>
		/// Reports success and leaves the wizard for the applications search page. It does not
		/// itself check the state of the queued update.
		/// </summary>
		protected void ButtonIsUpdating_Click(object sender, EventArgs e)
		{
			this.SiteAdmin.TriggerSuccess("The application(s) was updated successfully.");
			this.SiteAdmin.NavigateTo("Applications", "Search and Manage");
		}

		
		#endregion
	}
}
