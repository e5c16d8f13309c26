/*
 * Edits device definitions in a web form: the user picks a device type, then one of its
 * definitions, and edits its name, description, track filter template, upgradable flag, commands,
 * meta fields and message field dictionary of field mappings, scripts and trip definition.
 * Selecting a type rebinds the definition list, which re-fires the definition handler to load and
 * bind each section. The save, create, import and delete handlers reuse this chain through
 * ReloadDeviceType and ReloadDeviceDefinition. Edited values are read back from the repeaters and
 * lists into view objects for DeviceDefinitionWrapper. SetView chooses the visible panel, and some
 * handlers read panel visibility to pick the next view.
 */
namespace WelmeRel.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Privitix.Directory;
    using Privitix.Functional.Linq;
    using Privitix.Message;
    using Privitix.Nmea;
    using Privitix.Nmea.Command;
    using Privitix.Reflection;
    using Privitix.Templating;
    using Privitix.Web.UI;
    using WelmeRel.Online.Command;
    using WelmeRel.Online.Command.Template;
    using WelmeRel.Online.Directory;
    using WelmeRel.Online.Message;
    using WelmeRel.Online.Net.Tcp;
    using WelmeRel.Online.PostProcessing;
    using NLog;
    
    
    /// <summary>
    /// User control that also implements ILayoutContent, whose OnLoaded callback starts the
    /// binding; the protected fields are wired to the controls of the same ID in the markup.
    /// </summary>
    public class TemplateDeviceDefinition : UserControlBase, ILayoutContent
    {
        /// <summary>
        /// Shown with its label by SetError, as StatusMessagePanel is by SetStatus, and only when a
        /// non-empty message is given.
        /// </summary>
        protected Panel ErrorMessagePanel;
        protected Label ErrorLabel;
        protected Panel StatusMessagePanel;
        protected Label SuccessLabel;
        protected Panel pnlHeader;
        /// <summary>
        /// Each item carries "assemblyName,typeName" as its value; handlers split it on the comma
        /// and act only when exactly two parts come back.
        /// </summary>
        protected DropDownList ddlDeviceType;
        /// <summary>
        /// Lists the definitions whose BOType equals the selected type name, with the definition ID
        /// as each item's value.
        /// </summary>
        protected DropDownList ddlDeviceDefinition;
        protected Button btnNew;
        protected Button btnDisplayImportPanel;
        protected Panel pnlDetails;
        protected TextBox tbName;
        protected TextBox tbDescription;
        protected DropDownList ddlTrackFilterSettings;
        protected CheckBox cbUpgradable;
        /// <summary>
        /// Each item's value is a command ID; BindCommands checks the commands already assigned and
        /// GetCommands reads the boxes back.
        /// </summary>
        protected CheckBoxList cblCommands;
        protected PlaceHolder phMetaFields;
        /// <summary>
        /// Bound to DeviceDefinitionMetaField objects; rptMetaFields_ItemDataBound renders each
        /// one, GetMetaFields reads them back, and phMetaFields is hidden when there are none.
        /// </summary>
        protected Repeater rptMetaFields;
        protected Button btnSave;
        protected Button btnExport;
        protected Button btnDelete;
        protected Button btnDeleteYes;
        protected Button btnDeleteNo;
        protected Button btnDisplayMsgFieldDictPanel;
        protected Button btnDisplayDevicePanel;
        protected Panel pnlMsgFieldDict;
        /// <summary>
        /// One row per available input field of the definition, each with an enabled box, an output
        /// drop-down, multiplicator, constant and a hidden SaveChangesOnly flag.
        /// </summary>
        protected Repeater rptMsgFieldDict;
        /// <summary>
        /// One row per script, each with an output field drop-down, the output's type and unit, and
        /// the script text.
        /// </summary>
        protected Repeater rptMsgFieldDictScript;
        protected HtmlGenericControl TypesDefinitionType;
        /// <summary>
        /// Trip source list: always "GPS movement", plus "Device Input" when at least one boolean
        /// output is mapped; the companion value list holds items valued "fieldID,Variable" or
        /// "fieldID,Script".
        /// </summary>
        protected DropDownList ddlTripDefinitionType;
        protected HtmlGenericControl MinimumIdleTime;
        protected TextBox tbMinimumIdleTime;
        protected HtmlGenericControl TypesDefinitionTypeValue;
        protected DropDownList ddlTripDefinitionTypeValue;
        protected Button btnRefreshTrack;
        protected CheckBox cbExtendedIdle;
        protected Button btnSaveMapper;
        protected Button btnDisplayDetailsPanel;
        protected Button btnInitCopy;
        protected Button btnDisplayImportFromAppPanel;
        protected Panel pnlImport;
        protected FileUpload fuImport;
        protected RequiredFieldValidator ImportFileValidator;
        protected Button btnImport;
        protected Button btnHideImportPanel;
        protected Panel pnlCopy;
        protected Panel pnlToggler;
        /// <summary>
        /// Filled by InitCopyStep with the device definition mappers that can be overwritten;
        /// btnDoCopy_Click copies into each checked one.
        /// </summary>
        protected CheckBoxList cblDeviceMappers;
        protected Label lblDeviceMappersEmpty;
        protected Button btnDoCopy;
        protected Button btnCancelCopy;
        protected Panel pnlImportFromApp;
        protected DropDownList ddlImportFromAppApplications;
        protected DropDownList ddlImportFromAppDeviceMappers;
        protected Button btnImportFromApp;
        protected Button btnHideImportFromAppPanel;
        protected Panel pnlDevices;
        protected GridView gvDevices;
        protected Button btnHideDevicePanel;
        protected Panel pnlSelectDevice;
        /// <summary>
        /// Filled from ExistingDevicesException.Devices; its selected value is used as the ID of
        /// the definition an import overwrites.
        /// </summary>
        protected DropDownList DeviceSelector;
        protected Button btnApplyDeviceOverwrite;
        protected Button btnCancelDeviceOverwrite;
        
        /// <summary>
        /// Logger for the errors caught by the handlers below.
        /// </summary>
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Output drop-down items per field type name, built once by m_getOutputMapping; it lives
        /// only as long as this control instance and is cleared whenever a definition is loaded.
        /// </summary>
        private Dictionary<string, List<ListItem>> m_OutputMappingCache = new Dictionary<string, List<ListItem>>();
        /// <summary>
        /// Panel choices for SetView; None and Details both show the details panel together with
        /// the New and Import buttons.
        /// </summary>
        private enum View
        {
            None,
            Details,
            MsgFieldDict,
            Import,
            Copy,
            ImportFromApp,
            Devices,
            OverwriteDevice,
        }
        
        /// <summary>
        /// Binds the device type list on the first request only; on postback the lists come back
        /// from view state, and rebinding would duplicate items because BindDeviceTypes appends
        /// without clearing.
        /// </summary>
        public void OnLoaded(bool bIsPostBack)
        {			
			if (!bIsPostBack)
			{
				BindDeviceTypes();
			}
        }
        
        /// <summary>
        /// Splits the selected "assembly,type" value and lists the definitions of the type name
        /// part; any other shape passes an empty type name. ReloadDeviceType also calls this
        /// directly, with a null sender.
        /// </summary>
        protected void ddlDeviceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            string[] arrDeviceType = ddlDeviceType.SelectedValue.Split(',');
            if (arrDeviceType.Length == 2)
            {
                BindDeviceDefinitions(arrDeviceType[1]);
            }
            else
            {
                BindDeviceDefinitions(string.Empty);
            }
        }
        
        /// <summary>
        /// Loads the selected definition into every section of the form, or clears the form when no
        /// definition is selected, that is when the ID is 0. Runs on the list's postback and, with
        /// a null sender, from ReloadDeviceDefinition.
        /// </summary>
        protected void ddlDeviceDefinition_SelectedIndexChanged(object sender, EventArgs e)
        {
            int iDeviceDefinitionId = this.GetSelectedDeviceDefinitionID();
            if (iDeviceDefinitionId > 0)
            {
				try
				{
                    // The output mapping cache is dropped before rebinding so the output
                    // drop-downs are built from freshly read message fields.
                    m_OutputMappingCache.Clear();
                    
					DeviceDefinitionWrapper ddWrapper = this.LoadDeviceDefinition(iDeviceDefinitionId);

					tbName.Text = ddWrapper.DeviceDefinition.DisplayName;
					tbDescription.Text = ddWrapper.DeviceDefinition.DisplayDescription;
					cbUpgradable.Checked = ddWrapper.DeviceDefinition.Upgradable;

					this.BindTrackFilterSettings(ddWrapper.DeviceDefinition);
					this.BindCommands(ddWrapper.DeviceDefinition);
					this.BindMsgFieldDict(ddWrapper.DeviceDefinition);
					this.BindMetaFields(ddWrapper.DeviceDefinition.GetMetaFields());
				
					// When the dictionary, copy or import-from-app panel was open, the user lands
					// on the dictionary panel after the reload; otherwise the details panel is
					// shown.
					if(pnlMsgFieldDict.Visible || pnlCopy.Visible || pnlImportFromApp.Visible)
					{ 
						SetView(View.MsgFieldDict);
					}
					else
					{ 
						SetView(View.Details);
					}
				}
                catch (Exception ex)
                {
					// Any failure while loading or binding is logged and shown in the error panel,
					// and the current view is left as it was.
					m_nlog.ErrorException("DeviceType Select", ex);
					this.SetError(string.Format("An error occurred: {0}", ex.Message));
                }
            }
            else
            {
                // No definition is selected: name, description, flag, commands, mapping rows,
                // scripts and meta fields are emptied and the neutral view is shown.
                tbName.Text = string.Empty;
                tbDescription.Text = string.Empty;
                cbUpgradable.Checked = false;

                //clear command check boxes
                cblCommands.Items.Clear();
                ddlTrackFilterSettings.SelectedIndex = 0;

                //clear grid views
                rptMsgFieldDict.DataSource = new List<MsgFieldDictEntryViewObject>();
                rptMsgFieldDict.DataBind();
				
				rptMsgFieldDictScript.DataSource = new List<MsgFieldDictScriptViewObject>();
                rptMsgFieldDictScript.DataBind();
				
                this.BindMetaFields(new List<DeviceDefinitionMetaField>());
					
                SetView(View.None);
            }
        }
        
        /// <summary>
        /// Fills one mapping row from its MsgFieldDictEntryViewObject; header, footer and separator
        /// rows are skipped by the item type check.
        /// </summary>
        protected void rptMsgFieldDict_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;
            if ((item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem))
            {
                MsgFieldDictEntryViewObject mfEntry = (item.DataItem as MsgFieldDictEntryViewObject);
                if ((mfEntry != null))
                {                       
                    CheckBox cbEnabled = item.FindControl("cbEnabled") as CheckBox;
                    Literal ltrInput = item.FindControl("ltrInput") as Literal;
                    Literal ltrType = item.FindControl("ltrType") as Literal;
                    DropDownList ddlOutput = item.FindControl("ddlOutput") as DropDownList;
                    TextBox tbMultiplicator = item.FindControl("tbMultiplicator") as TextBox;
                    TextBox tbConstant = item.FindControl("tbConstant") as TextBox;
                    HiddenField hfSaveChangesOnly = item.FindControl("hfSaveChangesOnly") as HiddenField;

                    // The enabled box follows the view object, which BindMsgFieldDictEntries sets
                    // when the definition exposes the field as a device field property.
                    cbEnabled.Checked = mfEntry.Enabled;
                    ltrInput.Text = mfEntry.Input;
                    ltrType.Text = mfEntry.Type;

                    ddlOutput.Items.Clear();
                    // The output choices are the default-namespace fields of the same type as the
                    // input, so a System.Double input can only map to a System.Double output.
                    ddlOutput.Items.AddRange(this.m_getOutputMapping(mfEntry.Type));

                    // FindByText returns null when the stored output is not offered and
                    // IndexOf(null) gives -1, leaving no explicit selection so the first item,
                    // "--SELECT--", shows.
                    ddlOutput.SelectedIndex = ddlOutput.Items.IndexOf(
                        ddlOutput.Items.FindByText(mfEntry.Output));

                    // A numeric multiplicator is normalised through the invariant culture, so
                    // "1.50" is shown as "1.5"; text that does not parse is shown unchanged.
                    // Multiplicator and constant can be edited only for System.Double fields.
                    double dblMultiplicator = 0;
                    if(Double.TryParse(mfEntry.Multiplicator, System.Globalization.NumberStyles.Any,
                        System.Globalization.NumberFormatInfo.InvariantInfo, out dblMultiplicator))
                    { 
                        tbMultiplicator.Text = dblMultiplicator.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    { 
                        tbMultiplicator.Text = mfEntry.Multiplicator;
                    }
                    tbMultiplicator.Enabled = (ltrType.Text == "System.Double");

                    tbConstant.Text = mfEntry.Constant.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    tbConstant.Enabled = (ltrType.Text == "System.Double");

                    // SaveChangesOnly travels through a hidden field as "True" or "False" so
                    // GetMsgFieldDict can read it back with bool.TryParse on postback.
                    hfSaveChangesOnly.Value = mfEntry.SaveChangesOnly.ToString();
                }
            }
        }

		/// <summary>
		/// Fills one script row; its output drop-down gets every double, boolean and string field
		/// of the default namespace, and the stored output is selected by name, or nothing is
		/// selected when the name is not listed.
		/// </summary>
		protected void rptMsgFieldDictScript_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;
            if ((item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem))
            {
                MsgFieldDictScriptViewObject mfDictEntry = (item.DataItem as MsgFieldDictScriptViewObject);
                if ((mfDictEntry != null))
                {   
                    DropDownList ddlOutput = item.FindControl("ddlOutputScript") as DropDownList;
                    Literal ltrType = item.FindControl("ltrTypeScript") as Literal;
                    TextBox tbScript = item.FindControl("tbScript") as TextBox;
                    Literal ltrUnit = item.FindControl("ltrUnitScript") as Literal;
                    
                    BindOutputScript(ddlOutput);

                    ddlOutput.SelectedIndex = ddlOutput.Items.IndexOf(
                                                ddlOutput.Items.FindByText(mfDictEntry.Output));
                    ltrType.Text = mfDictEntry.Type;
                    tbScript.Text = mfDictEntry.Script;
                    ltrUnit.Text = mfDictEntry.Unit;
                    
                }
            }
        }
		
		/// <summary>
		/// Renders a meta field as a check box when its value is a bool, otherwise as a text box
		/// holding the value formatted with the session locale, the same culture GetMetaFields
		/// passes when reading it back.
		/// </summary>
		protected void rptMetaFields_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;
            if ((item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem))
            {
                DeviceDefinitionMetaField metaField = (item.DataItem as DeviceDefinitionMetaField);                
                if ((metaField != null))
                {
                    Literal ltrName = item.FindControl("ltrMfName") as Literal;
                    Literal ltrType = item.FindControl("ltrMfType") as Literal;
                    TextBox tbValue = item.FindControl("tbMfValue") as TextBox;
                    CheckBox cbValue = item.FindControl("cbMfValue") as CheckBox;

                    ltrName.Text = metaField.Name;
                    ltrType.Text = metaField.TypeName;
                    if (metaField.Value.GetType() != typeof(bool))
                    {
                        cbValue.Visible = false;
                        tbValue.Visible = true;
                        tbValue.Text = Convert.ToString(metaField.Value, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
                    }
                    else
                    {
                        tbValue.Visible = false;
                        cbValue.Visible = true;
                        cbValue.Checked = (bool)metaField.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the trip definition value row and sets the bottom border of the
        /// neighbouring rows to match.
        /// </summary>
        private void m_setTripDefinitionInputVisible(bool bVisible)
        {
            TypesDefinitionType.Style["border-bottom"] = "dotted thin #FFF";
            if (bVisible)
            {
                TypesDefinitionTypeValue.Visible = true;
                MinimumIdleTime.Style["border-bottom"] = "dotted thin #FFF";
            }
            else
            {
                TypesDefinitionTypeValue.Visible = false;
                MinimumIdleTime.Style["border-bottom"] = "dotted thin #999";
            }

        }

        /// <summary>
        /// Shows the value row for any trip source other than "GPS movement"; the lists themselves
        /// are not rebuilt here.
        /// </summary>
        protected void rptMsgFieldDictTripDefinitionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlType = sender as DropDownList;
            m_setTripDefinitionInputVisible(ddlType.SelectedValue != "GPS movement");
        } 

        /// <summary>
        /// When a script's output field changes, updates that row's unit and type text from the
        /// chosen message field, or sets both to "none" when the value is not a positive field ID,
        /// as with "--SELECT--", whose value is empty.
        /// </summary>
        protected void ddlOutputScript_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlOutputScript = sender as DropDownList;
            if (ddlOutputScript != null)
            {
                // Relies on the drop-down sitting directly inside the repeater item; with any
                // other parent the row is left untouched.
                RepeaterItem item = ddlOutputScript.Parent as RepeaterItem;
                if (item != null)
                {
                    Literal UnitScript = item.FindControl("ltrUnitScript") as Literal;
                    Literal TypeScript = item.FindControl("ltrTypeScript") as Literal;

                    int id = 0;
                    int.TryParse(ddlOutputScript.SelectedValue, out id);

                    MessageFieldReader mfReader = new MessageFieldReader();
                    MessageField? mf = null;
                    if (id > 0)
                    {
                        mf = mfReader.FindMessageField(id);
                    }
                    if (mf != null)
                    {
                        UnitScript.Text = mf.Value.UnitName;
                        TypeScript.Text = mf.Value.FieldType.FullName;
                        // A boolean script output can serve as the trip source, so the trip
                        // definition lists are rebuilt to offer it.
                        if (mf.Value.FieldType == typeof(bool))
                        {
                            this.m_updateTripDefinitionValue();
                        }
                    }
                    else
                    {
                        TypeScript.Text = "none";
                        UnitScript.Text = "none";
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates and installs a new definition of the selected type, registers every command
        /// GetAll returns on it, then reloads both lists and selects it by ID.
        /// </summary>
        protected void btnNew_Click(object sender, EventArgs e)
        {
            string[] arrDeviceType = ddlDeviceType.SelectedValue.Split(',');
            if (arrDeviceType.Length == 2)
            {
                try
                {
                    Dictionary<string, object> typeSpec = new Dictionary<string, object>();
                    typeSpec["assembly_name"] = arrDeviceType[0];
                    typeSpec["type_name"] = arrDeviceType[1];
                    LoadableType deviceType = new LoadableType(typeSpec, 0);
                    DeviceDefinition newDd = (DeviceDefinition)TypeManager.Load(deviceType, false);
                    newDd.Install(deviceType, false);
                    
                    GateCmdReader cmdReader = new GateCmdReader();
                    newDd.RegisterCommands(cmdReader.GetAll());

                    // The reload fills tbName from the new definition, so the status message below
                    // shows its name.
                    this.ReloadDeviceType(string.Empty);
                    this.ReloadDeviceDefinition(newDd.ID.ToString());

					this.SetStatus(string.Format("\"{0}\" has been created.", System.Web.HttpUtility.HtmlEncode(tbName.Text)));
                }
                catch (Exception ex)
                {
					this.SetError(string.Format("An error occurred: {0}", ex.Message));
                }
            }
        }
        
        /// <summary>
        /// Binds the devices of the selected definition before showing their panel.
        /// </summary>
        protected void btnDisplayDevicePanel_Click(object sender, EventArgs e)
        {
			BindDevices();
            SetView(View.Devices);
        }
        
        /// <summary>
        /// Returns to the details panel when a definition is selected, otherwise to the neutral
        /// view.
        /// </summary>
        protected void btnHideDevicePanel_Click(object sender, EventArgs e)
        {
            int id = this.GetSelectedDeviceDefinitionID();
            if (id > 0)
            {
                SetView(View.Details);
            }
            else
            {
                SetView(View.None);
            }
        }
                
        /// <summary>
        /// Writes each device row's cells, HTML-encoding every value because a cell's Text is
        /// rendered as markup.
        /// </summary>
        protected void gvDevices_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow gdRow = e.Row;
            if (gdRow.RowType == DataControlRowType.DataRow)
            {
                // Cell index:
                // 0: name;
                // 1: IMEI;
                // 2: Phone number (MSISDN);
                // 3: Username;
                // 4: Organization;
                // 5: Email, then Application;
                DeviceBag device = (DeviceBag)gdRow.DataItem;
                gdRow.Cells[0].Text = System.Web.HttpUtility.HtmlEncode(device.Name);
                gdRow.Cells[1].Text = System.Web.HttpUtility.HtmlEncode(device.IMEI);
                gdRow.Cells[2].Text = System.Web.HttpUtility.HtmlEncode(device.MSISDN.ToString());
                gdRow.Cells[3].Text = System.Web.HttpUtility.HtmlEncode(device.OwnerUsername);
                gdRow.Cells[4].Text = System.Web.HttpUtility.HtmlEncode(device.OwnerName);
                gdRow.Cells[5].Text = System.Web.HttpUtility.HtmlEncode(device.OwnerEmail);

                // Cell 5 finally holds the names of the owner's applications, each encoded and
                // followed by <br />, or "-" when the owner has none; one application lookup runs
                // per row.
                System.Text.StringBuilder sbApps = new System.Text.StringBuilder();
                ApplicationSearch searcher = new ApplicationSearch();
                searcher.LoadApplicationByUser(device.OwnerID);
                foreach (Application app in searcher.Applications)
                {
                    sbApps.Append(System.Web.HttpUtility.HtmlEncode(app.Name));
                    sbApps.Append("<br />");
                }
                gdRow.Cells[5].Text = sbApps.Length > 0 ? sbApps.ToString() : "-";
            }
        }
        
        protected void btnDisplayMsgFieldDictPanel_Click(object sender, EventArgs e)
        {
            SetView(View.MsgFieldDict);
        }
        
        protected void btnDisplayImportPanel_Click(object sender, EventArgs e)
        {
            SetView(View.Import);
        }
        
        /// <summary>
        /// Same rule as btnHideDevicePanel_Click: details when a definition is selected, otherwise
        /// the neutral view.
        /// </summary>
        protected void btnHideImportPanel_Click(object sender, EventArgs e)
        {
            int id = this.GetSelectedDeviceDefinitionID();
            if (id > 0)
            {
                SetView(View.Details);
            }
            else
            {
                SetView(View.None);
            }
        }
        
        /// <summary>
        /// Imports a definition from the uploaded XML and saves it through
        /// m_updateDeviceDefinition.
        /// </summary>
        protected void btnImport_Click(object sender, EventArgs e)
        {
            try
            {
                // The whole upload is read as text and handed to DeviceDefinitionWrapper.Import,
                // which produces the view object to save.
                System.IO.StreamReader stream = new System.IO.StreamReader(fuImport.PostedFile.InputStream);
                DeviceDefinitionViewObject ddvo = DeviceDefinitionWrapper.Import(stream.ReadToEnd());

                this.m_updateDeviceDefinition(ddvo);
            }
            catch (DeviceDefinitionWrapper.ExistingDevicesException exception)
            {
                // When the import collides with existing definitions, the parsed view object is
                // kept in view state and the user picks which definition to overwrite;
                // btnApplyDeviceOverwrite_Click resumes from there. Keeping it in view state needs
                // the view object to be serializable.
                DeviceSelector.DataSource = exception.Devices;
                DeviceSelector.DataTextField = "DisplayName";
                DeviceSelector.DataValueField = "ID";
                DeviceSelector.DataBind();

                this.ViewState["ImportXml"] = exception.DeviceDefinitionViewObject;
                SetView(View.OverwriteDevice);
            }
            catch (Exception ex)
            {
				m_nlog.ErrorException("DeviceType XML Import", ex);
				this.SetError(string.Format("An error occurred: {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// Resumes an import that hit existing definitions: the chosen definition's ID and Guid are
        /// written into the stored view object, so the save targets that definition.
        /// </summary>
        protected void btnApplyDeviceOverwrite_Click(object sender, EventArgs e)
        {
            DeviceDefinitionViewObject ddvo = (DeviceDefinitionViewObject)this.ViewState["ImportXml"];
            ddvo.ID = int.Parse(DeviceSelector.SelectedValue);
            ddvo.Guid = new DeviceDefinitionReader().GetByID(ddvo.ID).Guid;
            this.m_updateDeviceDefinition(ddvo);
        }

        /// <summary>
        /// Returns to the neutral view without saving the pending import.
        /// </summary>
        protected void btnCancelDeviceOverwrite_Click(object sender, EventArgs e)
        {
            SetView(View.None);
        }

        /// <summary>
        /// Adds or removes a script row. The current rows are read back from the repeater first, so
        /// edits made in the browser survive the rebind.
        /// </summary>
        protected void rptMsgFieldDictScript_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            List<MsgFieldDictScriptViewObject> arrMsgFieldDictScripts = new List<MsgFieldDictScriptViewObject>(this.GetMsgFieldDictScripts());
            bool updateTrackDefinition = false;
            if (e.CommandName == "Remove")
            {
                // The command argument is the row index to remove.
                int iIndex = int.Parse(e.CommandArgument.ToString());
                // Removing a boolean script, or one whose index lookup fails, can take away a trip
                // source, so the trip lists are then rebuilt after the rebind.
                try
                {
                    if (arrMsgFieldDictScripts[iIndex].Type == typeof(bool).ToString())
                    {
                        updateTrackDefinition = true;
                    }
                }
                catch
                {
                    updateTrackDefinition = true;
                }
                arrMsgFieldDictScripts.RemoveAt(iIndex);
                // Worked example: removing index 1 from rows indexed 0, 1, 2 leaves two rows, and
                // the loop renumbers the former index 2 to 1 so each index again equals its
                // position.
                for (int i = iIndex; i < arrMsgFieldDictScripts.Count; i++)
                {
                    arrMsgFieldDictScripts[i].Index = i;
                }
            }

            if (e.CommandName == "Add")
            {
                // A new row starts with output "--SELECT--", type and unit "none" and an empty
                // script; the rebind's ItemDataBound fills its drop-down.
                arrMsgFieldDictScripts.Add(new MsgFieldDictScriptViewObject(arrMsgFieldDictScripts.Count, "--SELECT--", "none", "", "none"));
            }
            rptMsgFieldDictScript.DataSource = arrMsgFieldDictScripts;
            rptMsgFieldDictScript.DataBind();

            // Rebuilt only after DataBind, because m_updateTripDefinitionValue scans the
            // repeater's current rows.
            if (updateTrackDefinition)
            {
                this.m_updateTripDefinitionValue();
            }
        }
                
        /// <summary>
        /// Saves an imported view object: the type is selected first because Save loads the
        /// definition through the selected type, SaveChangesOnly flags are taken from the installed
        /// type, then both lists are reloaded and the returned ID is selected.
        /// </summary>
        private void m_updateDeviceDefinition(DeviceDefinitionViewObject ddvo)
        {
            // Throws ArgumentException when the imported type is not among the listed types, so
            // nothing is saved.
            ReloadDeviceType(ddvo.DeviceType);
            this.m_syncSaveChangesOnlyData(ddvo);
            // Uses the Save overload that keeps the imported Guid; a missing dictionary passes
            // null entries and scripts.
            int id = this.Save(ddvo.ID, ddvo.Name, ddvo.Description, ddvo.TrackFilterSettingsGuid, ddvo.Upgradable,
                ddvo.Guid, (null != ddvo.MessageFieldDictionary ? ddvo.MessageFieldDictionary.Entries : null), ddvo.Commands, ddvo.Profiles, (null != ddvo.MessageFieldDictionary ? ddvo.MessageFieldDictionary.Scripts : null), ddvo.MetaFields, (null != ddvo.TripDefinition ? ddvo.TripDefinition : null));
            // Reloaded again so the definition list includes the saved definition before it is
            // selected.
            ReloadDeviceType(ddvo.DeviceType);
            ReloadDeviceDefinition(id.ToString());

            this.SetView(View.Details);
            this.SetStatus(string.Format("\"{0}\" has been updated.", System.Web.HttpUtility.HtmlEncode(tbName.Text)));
        }
        
        /// <summary>
        /// Overwrites each imported entry's SaveChangesOnly with the flag of the available entry
        /// with the same input name, taken from the first installed definition of the type;
        /// unmatched entries, and types not in "assembly,type" form, are left as imported.
        /// </summary>
        private void m_syncSaveChangesOnlyData(DeviceDefinitionViewObject ddvo)
        {
            string[] deviceTypeParts = ddvo.DeviceType.Split(',');
            if (deviceTypeParts.Length == 2)
            {
                DeviceDefinitionReader ddr = new DeviceDefinitionReader();
                DeviceDefinition dd = ddr.LoadByType(deviceTypeParts[1]).FirstOrDefault();
                if (dd == null)
                {
                    return;
                }

                List<Online.Directory.DeviceFieldProperty> availableEntries =
                    dd.GetAvailableMsgFieldDictEntries().ToList();

                foreach (var mfEntry in ddvo.MessageFieldDictionary.Entries)
                {
                    int index = availableEntries.FindIndex(p => p.MessageField.Name == mfEntry.Input);
                    if (index >= 0)
                    {
                        mfEntry.SaveChangesOnly = availableEntries[index].SaveChangesOnly;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the current form as an XML file. Only enabled mapping rows and checked
        /// commands go into the export, while scripts, meta fields and the trip definition are
        /// taken from the form in full.
        /// </summary>
        protected void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                string[] arrDeviceType = ddlDeviceType.SelectedValue.Split(',');
                if (arrDeviceType.Length == 2)
                {
                    int id = this.GetSelectedDeviceDefinitionID();
                    DeviceDefinitionWrapper ddw = this.LoadDeviceDefinition(id);

                    DeviceDefinitionViewObject ddvo = new DeviceDefinitionViewObject(
                        arrDeviceType[0], arrDeviceType[1], this.tbName.Text, this.tbDescription.Text,
                        ddw.DeviceDefinition.TrackFilterSettingsGuid, this.cbUpgradable.Checked,
                        ddw.DeviceDefinition.Guid,  ddw.DeviceDefinition.NamespaceNameWrapper,
                        this.GetSelectedMsgFieldDict(), this.GetSelectedCommands(ddw.DeviceDefinition.ID), GetProfiles(ddw.DeviceDefinition.ID),
                        this.GetMsgFieldDictScripts(), this.GetMetaFields(), this.GetMsgFieldTripDefinition());

                    string strXml = DeviceDefinitionWrapper.Export(ddvo);
                    
                    // The response is cleared and ended so no page markup is appended to the XML;
                    // the file name is the definition name plus ".xml".
                    Response.Clear();
                    Response.ContentType = "application/octet-stream";
                    Response.AddHeader("Content-Disposition", "attachment; filename=\"" + tbName.Text + ".xml\"");
                    Response.Flush();
                    Response.Write(strXml);
                    Response.End();
                }
            }
            catch (Exception ex)
            {
				// Logged and rethrown, so export errors do not reach the error panel.
				m_nlog.ErrorException("DeviceType XML Export", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Saves the form into the selected definition. Unlike export, all mapping rows and all
        /// commands are sent, each carrying its own enabled or checked flag.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                int id = this.GetSelectedDeviceDefinitionID();

                // When the dictionary panel is open, the status message gets an extra sentence
                // about applying dictionary changes to applications through the copy function.
                string ignoreDictChangesNotice = pnlMsgFieldDict.Visible ?
                    " Use the \"Copy To Application\" function to apply the changes for VehicleTracker applications." :
                    string.Empty;

                // The track filter value is a Guid string, Guid.Empty for "Default".
                // GetMsgFieldTripDefinition throws for a negative idle time or a missing trip
                // input, which ends in the error panel before anything is saved.
                this.Save(id, tbName.Text, tbDescription.Text, new Guid(ddlTrackFilterSettings.SelectedValue), cbUpgradable.Checked,
                    this.GetAllMsgFieldDict(), this.GetAllCommands(id), GetProfiles(id), this.GetMsgFieldDictScripts(), this.GetMetaFields(),
                    this.GetMsgFieldTripDefinition());
                
                this.SetStatus(string.Format("\"{0}\" has been updated.{1}",
                    System.Web.HttpUtility.HtmlEncode(tbName.Text), ignoreDictChangesNotice));
                
                // Reloading rebinds the definition list, which selects its first entry, so the
                // saved ID is selected again afterwards.
                this.ReloadDeviceType(string.Empty);
                this.ReloadDeviceDefinition(id.ToString());
            }
            catch (Exception ex)
            {
				m_nlog.ErrorException("DeviceType Save", ex);
				this.SetError(string.Format("An error occurred: {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// Saves the form first, then lists the mappers that the copy can overwrite; a failed save
        /// shows the error and no mapper list.
        /// </summary>
        protected void btnInitCopy_Click(object sender, EventArgs e)
        {
            int id = this.GetSelectedDeviceDefinitionID();
			
			try { 
                this.Save(id, tbName.Text, tbDescription.Text, new Guid(ddlTrackFilterSettings.SelectedValue),
                    cbUpgradable.Checked, this.GetAllMsgFieldDict(), this.GetAllCommands(id), GetProfiles(id),
                    this.GetMsgFieldDictScripts(), this.GetMetaFields(), this.GetMsgFieldTripDefinition());

                InitCopyStep(id);
			}
            catch (Exception ex)
            {
				this.SetError(string.Format("An error occurred: {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// Lists this definition's mappers sorted case-insensitively by display name; with none,
        /// the toggler is hidden, the copy button disabled and the empty-list label shown.
        /// </summary>
        protected void InitCopyStep(int id)
        {
            DeviceDefinitionMapperReader searcher = new DeviceDefinitionMapperReader();

            List<DeviceDefinitionMapperBag> mappers = new List<DeviceDefinitionMapperBag>(searcher.GetByDeviceDefinition(id));
            mappers.Sort(
                    delegate(DeviceDefinitionMapperBag a, DeviceDefinitionMapperBag b)
                    {
                        return
                            a.DisplayName.ToLowerInvariant().CompareTo(
                                    b.DisplayName.ToLowerInvariant());
                    });

            cblDeviceMappers.DataSource = new List<DeviceDefinitionMapperBag>(mappers);
            cblDeviceMappers.DataBind();

            if (cblDeviceMappers.Items.Count > 0)
            {
                pnlToggler.Visible = true;
                lblDeviceMappersEmpty.Visible = false;
                btnDoCopy.Enabled = true;
            }
            else
            {
                pnlToggler.Visible = false;
                lblDeviceMappersEmpty.Visible = true;
                btnDoCopy.Enabled = false;
            }

            SetView(View.Copy);
        }
        
        /// <summary>
        /// Copies the form's mapping rows, scripts and trip definition into each checked mapper and
        /// gathers the devices that use those mappers. Worked example: checking two mappers used by
        /// 3 and 2 devices gives count 2 and one disconnect command carrying five device IDs.
        /// </summary>
        protected void btnDoCopy_Click(object sender, EventArgs e)
        {
            try
            {
                int count = 0;
                List<int> devicesToDisconnect = new List<int>();
                DeviceReader deviceReader = new DeviceReader();
                int id = this.GetSelectedDeviceDefinitionID();
                foreach (ListItem listItem in cblDeviceMappers.Items)
                {
                    if (listItem.Selected)
                    {
                        int copyMapperID = 0;
                        int.TryParse(listItem.Value, out copyMapperID);
                        if (copyMapperID > 0)
                        {
                            // The wrapper is loaded anew for every mapper, with mapper validation
                            // switched on as in Save.
                            DeviceDefinitionWrapper ddWrapper = this.LoadDeviceDefinition(id);
                            ddWrapper.MapperValidation = true;
                            ddWrapper.CopyMapper(copyMapperID, this.GetAllMsgFieldDict(), this.GetMsgFieldDictScripts(), this.GetMsgFieldTripDefinition());
                            foreach (DeviceBag device in deviceReader.GetByMessageFieldDictionary(copyMapperID))
                            {
                                devicesToDisconnect.Add(device.ID);
                            }
                            count++;
                        }
                    }
                }

                // With nothing checked no status is set, though the view still returns to details.
                if (count > 0)
                {
                    if (devicesToDisconnect.Count > 0)
                    {
                        // All affected devices are disconnected in one command, so that they pick
                        // up the new mapping. Nothing is sent when no mapper was selected.
                        this.m_SendCommandTrusted(new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder(devicesToDisconnect.ToArray(), Privitix.Nmea.Command.DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.DeviceIDs));
                    }
                    this.SetStatus(string.Format("Copy completed successfully. <strong>{0}</strong> device mappers were overwritten.", count));
                }

                SetView(View.Details);
            }
            catch (Exception ex)
            {
				m_nlog.ErrorException("DeviceType Copy", ex);
				this.SetError(string.Format("An error occurred: {0}", ex.Message));
            }
        }
        
        protected void btnCancelCopy_Click(object sender, EventArgs e)
        {
            SetView(View.MsgFieldDict);
        }

        protected void btnDisplayDetailsPanel_Click(object sender, EventArgs e)
        {
            SetView(View.Details);
        }

        /// <summary>
        /// Lists the applications of the business object type named in the call, sorted
        /// case-insensitively, clears the mapper list and disables import until an application with
        /// mappers is chosen.
        /// </summary>
        protected void btnDisplayImportFromAppPanel_Click(object sender, EventArgs e)
        {
            ApplicationReader searcher = new ApplicationReader();

            List<ApplicationBag> apps = new List<ApplicationBag>(searcher.GetByBOType("WelmeRel.VehicleTracker.VehicleTrackerApplication"));
            apps.Sort(
                delegate(ApplicationBag a, ApplicationBag b)
                    {
                        return a.Name.ToLowerInvariant().CompareTo(b.Name.ToLowerInvariant());
                    });

            ddlImportFromAppApplications.DataSource = new List<ApplicationBag>(apps);
            ddlImportFromAppApplications.DataBind();
            // SelectedIndex -1 leaves no explicit selection, so the browser shows the first
            // application.
            ddlImportFromAppApplications.SelectedIndex = -1;

            ddlImportFromAppDeviceMappers.DataSource = new List<DeviceDefinitionMapperBag>();
            ddlImportFromAppDeviceMappers.DataBind();
            ddlImportFromAppDeviceMappers.SelectedIndex = -1;

            btnImportFromApp.Enabled = false;
            
            SetView(View.ImportFromApp);
        }

        /// <summary>
        /// Lists the mappers of the selected definition within the chosen application, sorted
        /// case-insensitively by name, and enables import only when there is at least one. Without
        /// a selected definition the lists stay as they are.
        /// </summary>
        protected void ddlImportFromAppApplications_SelectedIndexChanged(object sender, EventArgs e)
        {
            int id = this.GetSelectedDeviceDefinitionID();
            int appId = Convert.ToInt32(ddlImportFromAppApplications.SelectedValue);

            if (id > 0)
            {
                DeviceDefinitionMapperReader searcher = new DeviceDefinitionMapperReader();

                List<DeviceDefinitionMapperBag> mappers =
                    new List<DeviceDefinitionMapperBag>(
                        searcher.GetByDeviceDefinitionAndApplication(id, appId));

                mappers.Sort(
                    delegate(DeviceDefinitionMapperBag a, DeviceDefinitionMapperBag b)
                    {
                        return 
                            a.Name.ToLowerInvariant().CompareTo(
                                    b.Name.ToLowerInvariant());
                    });

                ddlImportFromAppDeviceMappers.DataSource = new List<DeviceDefinitionMapperBag>(mappers);
                ddlImportFromAppDeviceMappers.DataBind();

                btnImportFromApp.Enabled = (ddlImportFromAppDeviceMappers.Items.Count > 0);
            }
        }

        /// <summary>
        /// Replaces the definition's mapper template with the chosen application mapper: entries,
        /// scripts and trip definitions are cleared, recreated from the source mapper and saved by
        /// Update.
        /// </summary>
        protected void btnImportFromApp_Click(object sender, EventArgs e)
        {
            try
            {
                DeviceDefinitionWrapper ddWrapper = this.LoadDeviceDefinition(this.GetSelectedDeviceDefinitionID());
                int ddMapperId = ddWrapper.DeviceDefinition.DeviceMessageMapperTemplateID;
                int copyMapperId = Convert.ToInt32(ddlImportFromAppDeviceMappers.SelectedValue);

                var copyDeviceDefinitionMapper = new DeviceDefinitionMapper();
				copyDeviceDefinitionMapper.LoadByID(copyMapperId);

                var oldDeviceDefinitionMapper = new DeviceDefinitionMapperTemplate();
                oldDeviceDefinitionMapper.LoadByID(ddMapperId);
                // Clear the previous entries.
                oldDeviceDefinitionMapper.ClearFieldEntries();
                // Clear the previous scripts.
                oldDeviceDefinitionMapper.ClearScripts();
                // Clear the previous trip definitions.
                oldDeviceDefinitionMapper.ClearTripDefinitions();
                // Create and add entries.
                foreach (MessageFieldDictionaryEntry copyEntry in copyDeviceDefinitionMapper.FieldEntries)
                {
                    // Each source entry is recreated through the template with its input and
                    // output fields, multiplicator, constant and SaveChangesOnly flag.
                    MessageFieldDictionaryEntry fieldEntry = oldDeviceDefinitionMapper.NewFieldEntry(copyEntry.InMessageField, copyEntry.OutMessageField,
                        copyEntry.Multiplicator, copyEntry.Constant, copyEntry.SaveChangesOnly);
                    oldDeviceDefinitionMapper.AddFieldEntry(fieldEntry);
                }
                // Create and add scripts.
                foreach (MessageFieldDictionaryScript copyScript in copyDeviceDefinitionMapper.Scripts)
                {
                    MessageFieldDictionaryScript script = oldDeviceDefinitionMapper.NewScript(copyScript.OutMessageField, copyScript.Script);
                    oldDeviceDefinitionMapper.AddScript(script);
                }
                // TripDefinition
                MessageFieldDictionaryTripDefinition copyTripDef = copyDeviceDefinitionMapper.TripDefinition;
                // The trip definition is copied only when its output field is set and has a
                // positive ID; otherwise the template is saved with its trip definitions cleared.
                if (copyTripDef.OutMessageField.HasValue && copyTripDef.OutMessageField.Value.ID > 0)
                {
                    MessageFieldDictionaryTripDefinition tripDef = oldDeviceDefinitionMapper.NewTripDefinition(copyTripDef.OutMessageField, copyTripDef.Type, copyTripDef.ExtendedIdle, copyTripDef.MinimumIdleTime);
                    oldDeviceDefinitionMapper.AddTripDefinition(tripDef);
                }
                // Save the updated mapper template.
                oldDeviceDefinitionMapper.Update();

                int id = this.GetSelectedDeviceDefinitionID();

                // The dictionary view is set before reloading because the definition handler keeps
                // the dictionary panel when it is already visible.
                SetView(View.MsgFieldDict);
                this.ReloadDeviceType(string.Empty);
                this.ReloadDeviceDefinition(id.ToString());
                this.SetStatus("Copy completed successfully.");
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException("Import from app", ex);
                this.SetError(string.Format("An error occurred: {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// Removes the selected definition and reloads the type, which selects and loads the first
        /// remaining definition, if any.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            int id = this.GetSelectedDeviceDefinitionID();
            if (id > 0)
            {
                try
                {
                    DeviceDefinitionWrapper ddWrapper = this.LoadDeviceDefinition(id);
                    ddWrapper.Remove();
                    // The name is taken before the reload replaces the form contents.
                    string deletedName = tbName.Text;
                    ReloadDeviceType(string.Empty);

                    this.SetStatus(string.Format("\"{0}\" has been deleted.", System.Web.HttpUtility.HtmlEncode(deletedName)));
                }
                catch (InvalidOperationException error)
                {
                    // An InvalidOperationException from the removal shows the devices panel for
                    // this definition next to the error message.
                    this.BindDevices();
                    this.SetView(View.Devices);

                    this.SetError(string.Format("An error occurred: {0}", error.Message));
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("DeviceType Delete", ex);
                    this.SetError(string.Format("An error occurred: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Lists every loaded type deriving from DeviceDefinition, sorted by description, then
        /// fires the type handler to fill the definition list. Items are appended, so this runs
        /// once per page, from OnLoaded.
        /// </summary>
        private void BindDeviceTypes()
        {
            List<LoadableType> deviceTypes = new List<LoadableType>();
            TypeCollection searcher = new TypeCollection();
            searcher.LoadByBaseType(typeof(DeviceDefinition));
            foreach (LoadableType types in searcher)
            {
                deviceTypes.Add(types);
            }

            deviceTypes.Sort(delegate(LoadableType a, LoadableType b) { return a.TypeDescription.CompareTo(b.TypeDescription); });

            foreach (LoadableType type in deviceTypes)
            {
                ddlDeviceType.Items.Add(new ListItem(type.TypeDescription, type.AssemblyName + "," + type.TypeName));
            }

            this.ReloadDeviceType(string.Empty);
        }
        
        /// <summary>
        /// Lists the definitions whose BOType equals the given type name and selects the first;
        /// with none, the list and the devices button are hidden. The final reload then loads the
        /// first definition or clears the form.
        /// </summary>
        private void BindDeviceDefinitions(string strBOType)
        {
			DeviceDefinitionReader ddReader = new DeviceDefinitionReader();
			IEnumerable<DeviceDefinition> definitions = ddReader.LoadAllForProtocols();
            ddlDeviceDefinition.Items.Clear();
            foreach (DeviceDefinition dd in definitions)
            {
                if (dd.BOType == strBOType)
                {
                    ddlDeviceDefinition.Items.Add(new ListItem(dd.DisplayName, dd.ID.ToString()));
                }
            }
            if (ddlDeviceDefinition.Items.Count > 0)
            {
                ddlDeviceDefinition.SelectedIndex = 0;
                ddlDeviceDefinition.Visible = true;
                btnDisplayDevicePanel.Visible = true;
            }
            else
            {
                ddlDeviceDefinition.Visible = false;
                btnDisplayDevicePanel.Visible = false;
            }

            this.ReloadDeviceDefinition(string.Empty);
        }
        
        /// <summary>
        /// Lists the assigned commands plus any available command not already present with the same
        /// ID and name, checks those named like an assigned command, and sorts the items by name.
        /// </summary>
        private void BindCommands(DeviceDefinition dd)
        {
            List<GateCmd> gcList = new List<GateCmd>();

            GateCmdReader commandReader = new GateCmdReader();

            List<GateCmd> selectedCommands = new List<GateCmd>(
                commandReader.GetByDeviceDefinition(dd.ID, true));

            gcList.AddRange(selectedCommands);

            foreach (GateCmd gc in dd.GetAvailableCommands())
            {
                GateCmd i = gcList.Find(delegate(GateCmd a) { return a.ID == gc.ID && a.Name == gc.Name; });
                if (null == i || ((i.ID != gc.ID) && (i.Name != gc.Name)))
                { 
                    gcList.Add(gc);
                }
            }

            List<ListItem> liList = new List<ListItem>();
            foreach (GateCmd gc in gcList)
            {
                try
                {
                    ListItem li = new ListItem(gc.Name, gc.ID.ToString());
					
					// Selection goes by name alone, so an available command that shares an
					// assigned command's name is checked too.
					GateCmd selected = selectedCommands.Find(delegate(GateCmd a) { return a.Name == gc.Name; });
					li.Selected = ((selected != null) && (selected.Name == gc.Name));
					
                    liList.Add(li);                    
                }
                catch (Exception)
                {
                    // command probably not installed.
                }
            }
            liList.Sort(delegate(ListItem a, ListItem b) { return a.Text.CompareTo(b.Text); } );

            cblCommands.Items.Clear();
            cblCommands.Items.AddRange(liList.ToArray());
        }
        
        private void BindMsgFieldDict(DeviceDefinition dd)
        {
			// Entries and scripts are bound before the trip definition because that step scans the
			// bound mapping and script rows for boolean outputs.
			this.BindMsgFieldDictEntries(dd);
			this.BindMsgFieldDictScripts(dd);
			this.BindMsgFieldDictTripDefinition(dd);
        }

		/// <summary>
		/// Builds one row per available field. A field the definition has as a device field
		/// property is enabled, with output, multiplicator and constant from the template entry of
		/// the same input name; other fields are disabled, with no output, multiplicator "1" and
		/// constant 0. Rows are sorted by input name.
		/// </summary>
		private void BindMsgFieldDictEntries(DeviceDefinition dd)
        {
            IEnumerable<DeviceFieldProperty> availableEntries = dd.GetAvailableMsgFieldDictEntries();

            if (availableEntries != null)
            {
                Dictionary<string, DeviceFieldProperty> deviceFields = new Dictionary<string, DeviceFieldProperty>();
                foreach (var deviceFieldProp in dd.DeviceFieldProperties)
                {
                    deviceFields[deviceFieldProp.MessageField.Name] = deviceFieldProp;
                }

                Dictionary<string, MessageFieldDictionaryEntry> mappedEntries = new Dictionary<string, MessageFieldDictionaryEntry>();
                if (null != dd.DeviceMessageMapperTemplate)
                {
                    foreach (MessageFieldDictionaryEntry entry in dd.DeviceMessageMapperTemplate.FieldEntries)
                    {
                        mappedEntries[entry.InMessageField.Name] = entry;
                    }
                }

                List<MsgFieldDictEntryViewObject> viewObjects = new List<MsgFieldDictEntryViewObject>();

                foreach (DeviceFieldProperty availableProp in availableEntries)
                {
                    DeviceFieldProperty deviceField;
                    MsgFieldDictEntryViewObject voMsgFieldDict = null;
                    if (deviceFields.TryGetValue(availableProp.MessageField.Name, out deviceField))
                    {
                        MessageField deviceMsgField = deviceField.MessageField;
                        MessageFieldDictionaryEntry mappedEntry;
                        if (!mappedEntries.TryGetValue(deviceMsgField.Name, out mappedEntry))
                        {
                            // Without a template entry the default entry value is used; a null or
                            // empty multiplicator is shown as "1".
                            mappedEntry = default(MessageFieldDictionaryEntry);
                        }
                        voMsgFieldDict = new MsgFieldDictEntryViewObject(true,
                            deviceMsgField.Name, deviceMsgField.FieldType.ToString(),
                            mappedEntry.OutMessageField.Name, !string.IsNullOrEmpty(mappedEntry.Multiplicator) ? mappedEntry.Multiplicator : "1",
                            mappedEntry.Constant, deviceField.SaveChangesOnly);
                    }
                    else
                    {
                        MessageField msgField = availableProp.MessageField;
                        voMsgFieldDict = new MsgFieldDictEntryViewObject(false,
                            msgField.Name, msgField.FieldType.ToString(), string.Empty, "1",
                            0, availableProp.SaveChangesOnly);
                    }
                    viewObjects.Add(voMsgFieldDict);
                }

                viewObjects.Sort(delegate(MsgFieldDictEntryViewObject a, MsgFieldDictEntryViewObject b) { return a.Input.CompareTo(b.Input); });

                rptMsgFieldDict.DataSource = viewObjects;
                rptMsgFieldDict.DataBind();
            }
            else
            {
                // A definition without available entries shows an empty table.
                rptMsgFieldDict.DataSource = new List<MsgFieldDictEntryViewObject>();
                rptMsgFieldDict.DataBind();
            }
        }

		/// <summary>
		/// Builds one row per template script; indexes follow the template order and the rows are
		/// then sorted by output name. Without a template the table is empty.
		/// </summary>
		private void BindMsgFieldDictScripts(DeviceDefinition dd)
        {
            List<MessageFieldDictionaryScript> msgScripts = (null != dd.DeviceMessageMapperTemplate) ?
                new List<MessageFieldDictionaryScript>(dd.DeviceMessageMapperTemplate.Scripts) :
                new List<MessageFieldDictionaryScript>();

            List<MsgFieldDictScriptViewObject> scriptObjects = new List<MsgFieldDictScriptViewObject>();
            int i = 0;
            foreach (MessageFieldDictionaryScript msgScript in msgScripts)
            {
                MsgFieldDictScriptViewObject msgFieldDictScript = new MsgFieldDictScriptViewObject(
                    i++,
                    msgScript.OutMessageField.Name,
                    msgScript.OutMessageField.FieldType.FullName,
                    msgScript.Script,
                    msgScript.OutMessageField.UnitName);
                scriptObjects.Add(msgFieldDictScript);
            }

            scriptObjects.Sort(delegate(MsgFieldDictScriptViewObject a, MsgFieldDictScriptViewObject b) { return a.Output.CompareTo(b.Output); });

            rptMsgFieldDictScript.DataSource = scriptObjects;
            rptMsgFieldDictScript.DataBind();
        }
        
        /// <summary>
        /// Reads the template's trip definition, or the default one when there is no template, and
        /// hands its values to m_updateTripDefinitionValue, which rebuilds the lists and selects
        /// them.
        /// </summary>
        private void BindMsgFieldDictTripDefinition(DeviceDefinition dd)
        {
            // Default - Device Input
            ListItem tripDefType = new ListItem("GPS movement", "GPS movement");
            ListItem tripDefValue = null;
            
            // These controls are never added to the page; they only carry the checked state and
            // idle time into m_updateTripDefinitionValue.
            CheckBox extendedIdle = new CheckBox();
            TextBox minIdleTime = new TextBox();

            MessageFieldDictionaryTripDefinition tripDef;
            if (dd == null || dd.DeviceMessageMapperTemplate == null)
            {
                tripDef = MessageFieldDictionaryTripDefinition.GetDefaultTripDefinition();
            }
            else
            {
                tripDef = dd.DeviceMessageMapperTemplate.TripDefinition;
            }

            // Variable and Script sources select "Device Input" and a value item of
            // "fieldID,Type"; ListItem equality compares text and value, so
            // m_updateTripDefinitionValue finds the matching item with IndexOf. Example: field ID
            // 42 of type Variable gives the value "42,Variable".
            if (tripDef.Type == TripDefinitionType.Variable || tripDef.Type == TripDefinitionType.Script)
            {
                tripDefType = new ListItem("Device Input");
                tripDefValue = new ListItem(tripDef.OutMessageField.Value.Name, tripDef.OutMessageField.Value.ID + "," + tripDef.Type.ToString());
            }
                        
            extendedIdle.Checked = tripDef.ExtendedIdle;

            minIdleTime.Text = tripDef.MinimumIdleTime.ToString();
            
            this.m_updateTripDefinitionValue(tripDefType, tripDefValue,
                extendedIdle, minIdleTime);
        }

        /// <summary>
        /// Rebuilds the trip lists while keeping the selections currently on the page.
        /// </summary>
        private void m_updateTripDefinitionValue()
        {
            this.m_updateTripDefinitionValue(null, null, null, null);
        }

        /// <summary>
        /// Rebuilds the trip type and value lists from the boolean outputs currently mapped, then
        /// reselects the given items, or the ones selected on the page when liType is null, and
        /// shows the value row only for a device input with at least one candidate.
        /// </summary>
        private void m_updateTripDefinitionValue(ListItem liType, ListItem liValue,
            CheckBox cbIdle, TextBox tbMinIdle)
        {
            ListItem tripDefType = liType;
            ListItem tripDefValue = liValue;
            CheckBox extendedIdle = cbIdle;
            TextBox minIdleTime = tbMinIdle;
            
            // The current items are captured before the lists are cleared; they stay usable as
            // search keys because only their text and value matter to IndexOf.
            if (liType == null)
            {
                tripDefValue = ddlTripDefinitionTypeValue.SelectedItem;
                tripDefType = ddlTripDefinitionType.SelectedItem;
                extendedIdle = cbExtendedIdle;
                minIdleTime = tbMinimumIdleTime;
            }

			//reset lists
			ddlTripDefinitionTypeValue.Items.Clear();
			ddlTripDefinitionType.Items.Clear();
            ddlTripDefinitionType.Items.Add(
                new ListItem("GPS movement", "GPS movement"));

            //search possible boolean values in mapper entry
            List<ListItem> tripDefs = new List<ListItem>();
            // Candidates from mapping rows: enabled, boolean input type and a chosen output,
            // giving the value "outputID,Variable".
            foreach (RepeaterItem item in rptMsgFieldDict.Items)
            {
                DropDownList ddlOutput = item.FindControl("ddlOutput") as DropDownList;
                CheckBox cbEnabled = item.FindControl("cbEnabled") as CheckBox;

                Literal ltrType = item.FindControl("ltrType") as Literal;

                if (cbEnabled.Checked &&
                    ltrType.Text == typeof(bool).ToString() &&
                    ddlOutput.SelectedItem.Text != "--SELECT--")
                {
                    tripDefs.Add(
                        new ListItem(ddlOutput.SelectedItem.Text,
                            ddlOutput.SelectedItem.Value + "," + TripDefinitionType.Variable.ToString()));
                }
            }

            //search possible boolean values in mapper script
            foreach (RepeaterItem item in rptMsgFieldDictScript.Items)
            {
                // Candidates from script rows: boolean output type and a chosen output, giving
                // "outputID,Script"; script rows have no enabled flag.
                DropDownList ddlOutput = item.FindControl("ddlOutputScript") as DropDownList;

                Literal ltrType = item.FindControl("ltrTypeScript") as Literal;

                if (ltrType.Text == typeof(bool).ToString() &&
                    ddlOutput.SelectedItem.Text != "--SELECT--")
                {
                    tripDefs.Add(
                        new ListItem(ddlOutput.SelectedItem.Text,
                            ddlOutput.SelectedItem.Value + "," + TripDefinitionType.Script.ToString()));
                }
            }

            tripDefs.Sort(delegate(ListItem left, ListItem right)
            {
                return String.Compare(left.Text, right.Text, StringComparison.InvariantCultureIgnoreCase);
            });
            
            ddlTripDefinitionTypeValue.Items.AddRange(tripDefs.ToArray());

            // "Device Input" and the "--SELECT--" placeholder with value -1 are offered only when
            // a candidate exists; GetMsgFieldTripDefinition treats -1 as no selection.
            if (tripDefs.Count > 0)
            {
                ddlTripDefinitionType.Items.Add(new ListItem("Device Input", "Device Input"));
                ddlTripDefinitionTypeValue.Items.Insert(0, new ListItem("--SELECT--", "-1"));
            }

			//select items
			ddlTripDefinitionType.SelectedIndex = ddlTripDefinitionType.Items.IndexOf(tripDefType);
			ddlTripDefinitionTypeValue.SelectedIndex = ddlTripDefinitionTypeValue.Items.IndexOf(tripDefValue);

            // Copies the checked state and idle time from the given carriers, or from the page
            // controls themselves when called without arguments.
            cbExtendedIdle.Checked = extendedIdle.Checked;
            tbMinimumIdleTime.Text = minIdleTime.Text;

            // With no candidates the value row stays hidden even when "Device Input" was the
            // previous type.
            if ((tripDefType != null && tripDefType.Value == "GPS movement") || (tripDefs.Count == 0))
            {
				m_setTripDefinitionInputVisible(false);
			}
			else
			{
				m_setTripDefinitionInputVisible(true);
			}

        }

        /// <summary>
        /// Rebuilds the trip lists on demand from the mapping and script rows as they currently
        /// stand.
        /// </summary>
        protected void btnRefreshTrack_Click(object sender, EventArgs e)
        {
            m_updateTripDefinitionValue();
        }

        /// <summary>
        /// Binds the meta fields sorted case-insensitively by name and hides their placeholder when
        /// the list is empty.
        /// </summary>
        private void BindMetaFields(IEnumerable<DeviceDefinitionMetaField> enumerableMetaFields)
        {
            List<DeviceDefinitionMetaField> metaFields =
                new List<DeviceDefinitionMetaField>(enumerableMetaFields);
            metaFields.Sort(delegate(DeviceDefinitionMetaField a, DeviceDefinitionMetaField b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });
            
            rptMetaFields.DataSource = metaFields;
            rptMetaFields.DataBind();

            phMetaFields.Visible = (metaFields.Count > 0);
        }

        /// <summary>
        /// Lists "Default" with Guid.Empty and every track filter settings template whose settings
        /// load with a positive ID, marking the one whose template Guid equals the definition's.
        /// With no match nothing is marked, so the first item, "Default", shows.
        /// </summary>
        protected virtual void BindTrackFilterSettings(DeviceDefinition def)
        {
            this.ddlTrackFilterSettings.Items.Clear();

            ddlTrackFilterSettings.Items.Add(new ListItem("Default", Guid.Empty.ToString()));
            TemplateManager searcher = new TemplateManager();
            var trackFilterTemplates = searcher.GetTemplatesByType(typeof(TrackFilterSettings).FullName);
            foreach (TemplateBag t in trackFilterTemplates)
            {
                TrackFilterSettings trackFilterSettings = new TrackFilterSettings();
				trackFilterSettings.LoadByID(t.ObjectID);
                if (trackFilterSettings.ID > 0)
                {
                    ddlTrackFilterSettings.Items.Add(new ListItem(trackFilterSettings.Name, t.TemplateGuid.ToString())
                        { Selected = (def.TrackFilterSettingsGuid == t.TemplateGuid) });
                }
            }
        }
        
        /// <summary>
        /// Returns output items for a field type name: "--SELECT--" with an empty value, then
        /// default-namespace fields of that type sorted case-insensitively, skipping names that
        /// start with "_". The first call per type reads every field and caches the list; later
        /// calls return new ListItem copies, so one row's selection is not held by an item object
        /// another row shares.
        /// </summary>
        private ListItem[] m_getOutputMapping(string strType)
        {
            if (m_OutputMappingCache.ContainsKey(strType))
            {
                int count = m_OutputMappingCache[strType].Count;
                ListItem[] outputMapping = new ListItem[count];
                for (int i = 0; i < count; ++i)
                {
                    ListItem li = m_OutputMappingCache[strType][i];
                    outputMapping[i] = new ListItem(li.Text, li.Value);
                }
                return outputMapping;
            }
            else
            {
                MessageFieldReader searcher = new MessageFieldReader();
                List<MessageField> msgFields = new List<MessageField>(searcher.LoadAll());
                msgFields.Sort(
                    delegate(MessageField a, MessageField b)
                    {
                        return a.Name.ToLowerInvariant().CompareTo(
                                    b.Name.ToLowerInvariant());
                    });
                List<ListItem> output = new List<ListItem>();

                // default namespace id
                int nsID = MessageNamespace.GetDefaultNamespace().ID;

                output.Add(new ListItem("--SELECT--", string.Empty));
                foreach (MessageField msgField in msgFields)
                {
                    if (msgField.NamespaceId == nsID &&
                        msgField.FieldType.ToString() == strType &&
                        !msgField.Name.StartsWith("_")) // "_" signifies os generated meta field
                    {
                        output.Add(new ListItem(msgField.Name, msgField.ID.ToString()));
                    }
                }
                // The cache keeps the original items, which this first caller also receives.
                m_OutputMappingCache[strType] = output;
                return output.ToArray();
            }
        }

        /// <summary>
        /// Fills a script output list with default-namespace double, boolean and string fields,
        /// skipping "_" names; unlike m_getOutputMapping it reads every field on each call.
        /// </summary>
        private void BindOutputScript(DropDownList ddlOutput)
        {
            MessageFieldReader searcher = new MessageFieldReader();
            List<MessageField> msgFields = new List<MessageField>(searcher.LoadAll());
            msgFields.Sort(
                delegate(MessageField a, MessageField b)
                {
                    return a.Name.ToLowerInvariant().CompareTo(
                                b.Name.ToLowerInvariant());
                });
            int nsID = MessageNamespace.GetDefaultNamespace().ID;

            ddlOutput.Items.Clear();
            ddlOutput.Items.Add(new ListItem("--SELECT--", string.Empty));
            foreach (MessageField msgField in msgFields)
            {
                if (msgField.NamespaceId == nsID &&
                    !msgField.Name.StartsWith("_") &&
                    (msgField.FieldType.ToString() == typeof(double).ToString() ||
                    msgField.FieldType.ToString() == typeof(bool).ToString() ||
                    msgField.FieldType.ToString() == typeof(string).ToString()))
                {
                    ddlOutput.Items.Add(new ListItem(msgField.Name, msgField.ID.ToString()));
                }
            }
        }
        
        /// <summary>
        /// Binds the devices of the selected definition, or an empty list when no definition is
        /// selected or it has no devices.
        /// </summary>
        private void BindDevices()
        {
            int id = this.GetSelectedDeviceDefinitionID();
            List<DeviceBag> devices = null;
            if (id > 0)
            {
				DeviceReader ddReader = new DeviceReader();
                List<DeviceBag> deviceBags = new List<DeviceBag>(ddReader.GetByDeviceDefinition(id));
                devices = deviceBags;
            }

            if ((null != devices) && (devices.Count > 0))
            { 
                gvDevices.DataSource = devices;
            }
            else
            { 
                gvDevices.DataSource = new List<DeviceBag>();
            }
            gvDevices.DataBind();
        }
        
        /// <summary>
        /// Wraps the definition using the selected device type value; any failure is replaced by a
        /// generic message and the original exception is dropped.
        /// </summary>
        private DeviceDefinitionWrapper LoadDeviceDefinition(int id)
        {
            try
            {
                return new DeviceDefinitionWrapper( this.ddlDeviceType.SelectedValue, id );
            }
            catch (Exception)
            {
                throw new Exception("An error occurred while trying to load a device type instance.");
            }
        }
		
        /// <summary>
        /// Saves with an explicit Guid, as imports need; mapper validation is switched on before
        /// Update, and the ID that Update returns is what callers reselect.
        /// </summary>
        private int Save(int id, string strName, string strDescription, Guid trackFilterTemplateGuid, bool bUpgradable,
            Guid guid, MsgFieldDictEntryViewObject[] arrMsgFieldDict, CommandViewObject[] arrCommands, ProfileViewObject[] arrProfiles, MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts,
            DeviceDefinitionMetaFieldBag[] arrMetaFields, MsgFieldDictTripDefinitionViewObject tripDefinition)
        {
            DeviceDefinitionWrapper ddWrapper = this.LoadDeviceDefinition(id);
            ddWrapper.MapperValidation = true;

            return ddWrapper.Update(strName, strDescription, trackFilterTemplateGuid, bUpgradable, guid,
                arrMsgFieldDict, arrCommands, arrProfiles, arrMsgFieldDictScripts, arrMetaFields, tripDefinition);
        }
		
		/// <summary>
		/// Same as the overload above but keeps the definition's current Guid.
		/// </summary>
		private int Save(int id, string strName, string strDescription, Guid trackFilterTemplateGuid, bool bUpgradable,
            MsgFieldDictEntryViewObject[] arrMsgFieldDict, CommandViewObject[] arrCommands, ProfileViewObject[] arrProfiles, MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts,
            DeviceDefinitionMetaFieldBag[] arrMetaFields, MsgFieldDictTripDefinitionViewObject tripDefinition)
        {
            DeviceDefinitionWrapper ddWrapper = this.LoadDeviceDefinition(id);
            ddWrapper.MapperValidation = true;

            return ddWrapper.Update(strName, strDescription, trackFilterTemplateGuid, bUpgradable, ddWrapper.DeviceDefinition.Guid,
                arrMsgFieldDict, arrCommands, arrProfiles, arrMsgFieldDictScripts, arrMetaFields, tripDefinition);
        }
				
        #region Protected members & properties

		/// <summary>
		/// Shows a non-empty error and resets the stored scroll position so the page opens at the
		/// top.
		/// </summary>
		private void SetError(string strError)
		{
			if(!string.IsNullOrEmpty(strError))
			{
				this.ErrorMessagePanel.Visible = true;
				this.ErrorLabel.Text = strError;
				m_ResetScrollPosition();
			}
		}

		/// <summary>
		/// Shows a non-empty status message; a label renders its text as markup, which is why
		/// callers encode the names they insert.
		/// </summary>
		private void SetStatus(string strStatus)
		{
			if(!string.IsNullOrEmpty(strStatus))
			{
				this.StatusMessagePanel.Visible = true;
				this.SuccessLabel.Text = strStatus;
			}
		}
        
		/// <summary>
		/// Selects the given "assembly,type" value, if any, and runs the type handler directly,
		/// since setting a selection in code raises no SelectedIndexChanged event. An empty
		/// argument keeps the current selection and only rebinds.
		/// </summary>
		private void ReloadDeviceType(string strDeviceType)
        {
            if (!string.IsNullOrEmpty(strDeviceType))
            {
                try
                {
                    // Assigning a value that is not in the list throws, which is reported as a
                    // type that is not installed.
                    ddlDeviceType.SelectedValue = strDeviceType;
                }
                catch (Exception)
                {
                    throw new ArgumentException("The specified type is not installed.");
                }
            }
            ddlDeviceType_SelectedIndexChanged(null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Selects the given definition ID, if any, and runs the definition handler directly to
        /// load it or clear the form.
        /// </summary>
        private void ReloadDeviceDefinition(string strDeviceDefinition)
        {
            if (!string.IsNullOrEmpty(strDeviceDefinition))
            { 
                ddlDeviceDefinition.SelectedValue = strDeviceDefinition;
            }
            ddlDeviceDefinition_SelectedIndexChanged(null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Hides every panel, shows the header, then reveals the panel for the requested view;
        /// Import and OverwriteDevice also hide the header, and only None and Details show the New
        /// and Import buttons.
        /// </summary>
        private void SetView(View view)
        {
            pnlDetails.Visible = false;
            pnlMsgFieldDict.Visible = false;
            pnlImport.Visible = false;
            pnlCopy.Visible = false;
            pnlImportFromApp.Visible = false;
            pnlDevices.Visible = false;
            pnlSelectDevice.Visible = false;
			
			pnlHeader.Visible = true;

            btnNew.Visible = false;
            btnDisplayImportPanel.Visible = false;

            switch (view)
            {
                case View.None:
                case View.Details:
                    pnlDetails.Visible = true;
					btnNew.Visible = true;
					btnDisplayImportPanel.Visible = true;
					break;
				case View.MsgFieldDict:
                    pnlMsgFieldDict.Visible = true;
                    break;
                case View.Import:
                    pnlImport.Visible = true;
					pnlHeader.Visible = false;
					break;
				case View.Copy:
                    pnlCopy.Visible = true;
                    break;
                case View.ImportFromApp:
                    pnlImportFromApp.Visible = true;
                    break;
				case View.Devices:
					pnlDevices.Visible = true;
					break;
                case View.OverwriteDevice:
                    pnlSelectDevice.Visible = true;
					pnlHeader.Visible = false;
					break;
            }
        }
        
        /// <summary>
        /// Returns the raw "assembly,type" value of the type list.
        /// </summary>
        private string GetSelectedDeviceType()
        {
            return ddlDeviceType.SelectedValue;
        }
        
        /// <summary>
        /// Returns the selected definition ID, or 0 when nothing is selected or the value is not
        /// numeric; callers treat only values above 0 as a selection.
        /// </summary>
        private int GetSelectedDeviceDefinitionID()
        {
            int iRet = 0;
            int.TryParse(ddlDeviceDefinition.SelectedValue, out iRet);
            return iRet;
        }

        /// <summary>
        /// All listed commands with their checked flags, as sent by save and copy.
        /// </summary>
        private CommandViewObject[] GetAllCommands(int iDeviceDefinitionId)
        {
            return GetCommands(true, iDeviceDefinitionId);
        }
        
        /// <summary>
        /// Only the checked commands, as written by export.
        /// </summary>
        private CommandViewObject[] GetSelectedCommands(int iDeviceDefinitionId)
        {
            return GetCommands(false, iDeviceDefinitionId);
        }
        
        /// <summary>
        /// Builds one view object per listed command with a positive ID: template commands also
        /// carry their steps, the alias name comes from the definition's command alias map where 0
        /// means no alias, and commands without a loadable type are left out.
        /// </summary>
        private CommandViewObject[] GetCommands(bool bAll, int iDeviceDefinitionId)
        {
            List<CommandViewObject> retList = new List<CommandViewObject>();

            foreach (ListItem li in cblCommands.Items)
            {
                if (bAll || (li.Selected))
                {
                    int id = 0;
                    int.TryParse(li.Value, out id);
                    if (id > 0)
                    {
                        GateCmdReader gateCmdReader = new GateCmdReader();
                        GateCmd cmd = gateCmdReader.GetByCommandID(id);

                        List<TemplateCommandStepViewObject> steps = new List<TemplateCommandStepViewObject>();
                        // Only TemplateCmdExe commands carry steps; each step keeps its template,
                        // transport, description and acknowledgement settings.
                        if (cmd.GetType() == typeof(TemplateCmdExe))
                        {
                            TemplateCmdReader searcher = new TemplateCmdReader();
                            List<TemplateCmdStepBag> bags = new List<TemplateCmdStepBag>(searcher.GetSteps(id));

                            foreach (TemplateCmdStepBag bag in bags)
                            {
                                steps.Add(new TemplateCommandStepViewObject(
                                    bag.Template, bag.Transport, bag.StepDescription,
                                    bag.AckRegex, bag.AckTransports,
                                    bag.AckTimeout, bag.AckTimeoutAction, bag.AckTimeoutRetry));
                            }
                        }
                                                
                        LoadableType? loadableType = gateCmdReader.GetLoadableType((id));
                        if (loadableType != null)
                        {
                            string aliasName = string.Empty;
                            // The definition and its alias map are read again for every command.
                            IDictionary<int, int> aliases = new DeviceDefinitionReader().GetByID(iDeviceDefinitionId).GetCommandAliases();
                            if(aliases.ContainsKey(cmd.ID) && aliases[cmd.ID] != 0)
                            { 
                                GateCmd aliasCmd = gateCmdReader.GetByCommandID(aliases[cmd.ID]);
                                if (aliasCmd != null)
                                {
                                    aliasName = aliasCmd.Name;
                                }
                            }

                            CommandViewObject retCmd = new CommandViewObject(
                                loadableType.Value.AssemblyName, loadableType.Value.TypeName, li.Selected, li.Text,
                                cmd.Description, cmd.Special, cmd.Namespace, aliasName, steps.ToArray());
                            
                            retList.Add(retCmd);
                        }
                    }
                }
            }
            return retList.ToArray();
        }
		
		/// <summary>
		/// Maps the settings profiles stored for the definition to view objects; it reads the
		/// store, not the form.
		/// </summary>
		private static ProfileViewObject[] GetProfiles(int iDeviceDefinitionId)
		{
			List<ProfileViewObject> retList = new List<ProfileViewObject>();
            SettingsProfileReader ddReader = new SettingsProfileReader();
            IEnumerable<SettingsProfileBag> profiles = ddReader.GetAllForDeviceDefinition(iDeviceDefinitionId);
            foreach (SettingsProfileBag profile in profiles)
            {
				retList.Add(new ProfileViewObject() {Id = profile.Id, Name = profile.Name, Template = profile.Template, Transport = profile.Transport});
			}
            return retList.ToArray();
		}
        
        private MsgFieldDictEntryViewObject[] GetAllMsgFieldDict()
        {
            return GetMsgFieldDict(true);
        }
        
        private MsgFieldDictEntryViewObject[] GetSelectedMsgFieldDict()
        {
            return GetMsgFieldDict(false);
        }
        
        /// <summary>
        /// Reads mapping rows back from the repeater, either all rows or only the enabled ones.
        /// "--SELECT--" becomes an empty output, a constant that does not parse becomes 0, and the
        /// multiplicator is passed on as typed. Example: constant "2.5" parses to 2.5 under the
        /// invariant culture.
        /// </summary>
        private MsgFieldDictEntryViewObject[] GetMsgFieldDict(bool bAll)
        {
            List<MsgFieldDictEntryViewObject> retList = new List<MsgFieldDictEntryViewObject>();

            foreach (RepeaterItem item in rptMsgFieldDict.Items)
            {
                if ( item.ItemType == ListItemType.Item ||
                    item.ItemType == ListItemType.AlternatingItem)
                {
                    CheckBox cbEnabled = item.FindControl("cbEnabled") as CheckBox;
                    if (bAll || cbEnabled.Checked)
                    {
                        Literal ltrInput = item.FindControl("ltrInput") as Literal;
                        Literal ltrType = item.FindControl("ltrType") as Literal;
                        DropDownList ddlOutput = item.FindControl("ddlOutput") as DropDownList;
                        TextBox tbMultiplicator = item.FindControl("tbMultiplicator") as TextBox;
                        TextBox tbConstant = item.FindControl("tbConstant") as TextBox;
                        HiddenField hfSaveChangesOnly = item.FindControl("hfSaveChangesOnly") as HiddenField;

                        string outputMsgField = ddlOutput.SelectedItem.Text;
                        if (string.Compare(outputMsgField, "--SELECT--",
                            StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            outputMsgField = string.Empty;
                        }

                        double dblConstant = 0;
                        double.TryParse(tbConstant.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dblConstant);

                        bool saveChangesOnly = false;
                        bool.TryParse(hfSaveChangesOnly.Value, out saveChangesOnly);

                        retList.Add(new MsgFieldDictEntryViewObject(
                            cbEnabled.Checked,
                            ltrInput.Text, ltrType.Text, outputMsgField,
                            tbMultiplicator.Text, dblConstant, saveChangesOnly));
                    }
                }
            }
            return retList.ToArray();
        }
		
        /// <summary>
        /// Reads script rows in display order, numbering them from 0; the output is taken as its
        /// display text, "--SELECT--" included.
        /// </summary>
        private MsgFieldDictScriptViewObject[] GetMsgFieldDictScripts()
        {
            List<MsgFieldDictScriptViewObject> retList = new List<MsgFieldDictScriptViewObject>();

            int i = 0;
            foreach (RepeaterItem item in rptMsgFieldDictScript.Items)
            {
                if (item.ItemType == ListItemType.Item ||
                    item.ItemType == ListItemType.AlternatingItem)
                {
                    DropDownList ddlOutput = item.FindControl("ddlOutputScript") as DropDownList;

                    Literal ltrType = item.FindControl("ltrTypeScript") as Literal;

                    TextBox tbScript = item.FindControl("tbScript") as TextBox;                    

                    Literal ltrUnit = item.FindControl("ltrUnitScript") as Literal;

                    retList.Add(new MsgFieldDictScriptViewObject(i++,
                        ddlOutput.SelectedItem.Text, ltrType.Text,
                        tbScript.Text, ltrUnit.Text));
                }
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Reads the trip definition from the form. A non-numeric idle time counts as 0 and a
        /// negative one throws; for a device input the lists are rebuilt first so the chosen value
        /// is still a current candidate, and a missing or "--SELECT--" value throws.
        /// </summary>
        private MsgFieldDictTripDefinitionViewObject GetMsgFieldTripDefinition()
        {
            int minimumIdleTime = 0;
            int.TryParse(tbMinimumIdleTime.Text, out minimumIdleTime);

            if (minimumIdleTime < 0)
            {
                throw new System.IO.InvalidDataException("Minimum Idle Time should be 0 or more.");
            }
            if (ddlTripDefinitionType.SelectedValue == "GPS movement")
            {
                return new MsgFieldDictTripDefinitionViewObject(TripDefinitionType.GpsMovement, cbExtendedIdle.Checked, minimumIdleTime);
            }
            else
            {
                this.m_updateTripDefinitionValue();
                var liTypeValue = ddlTripDefinitionTypeValue.SelectedItem;
                if (liTypeValue == null || liTypeValue.Value == "-1")
                {
                    throw new System.InvalidOperationException("Trip definition does not have the input field selected.");
                }
                
                return new MsgFieldDictTripDefinitionViewObject(liTypeValue.Text, liTypeValue.Value,
                    cbExtendedIdle.Checked, minimumIdleTime);
            }
        }

        /// <summary>
        /// Reads meta fields back: System.Boolean fields from the check box, others from the text
        /// box, each passed with the session locale to DeviceDefinitionMetaField and then converted
        /// to a bag.
        /// </summary>
        private DeviceDefinitionMetaFieldBag[] GetMetaFields()
        {
            List<DeviceDefinitionMetaFieldBag> metaFields =
                new List<DeviceDefinitionMetaFieldBag>();

            foreach (RepeaterItem item in rptMetaFields.Items)
            {
                if (item.ItemType == ListItemType.Item ||
                    item.ItemType == ListItemType.AlternatingItem)
                {
                    Literal ltrName = item.FindControl("ltrMfName") as Literal;
                    Literal ltrType = item.FindControl("ltrMfType") as Literal;
                    TextBox tbValue = item.FindControl("tbMfValue") as TextBox;
                    CheckBox cbValue = item.FindControl("cbMfValue") as CheckBox;

                    string strValue = !ltrType.Text.Equals("System.Boolean") ? tbValue.Text : cbValue.Checked.ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);

                    metaFields.Add(new DeviceDefinitionMetaField(ltrName.Text, ltrType.Text, strValue, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo).ToBag());
                }
            }

            return metaFields.ToArray();
        }

        /// <summary>
        /// Sends a command to the server over a trusted connection.
        /// </summary>
        private GenericCmd m_SendCommandTrusted(FRCMD cmd)
        {
            GenericCmd genericCmd = null;

            // A trusted connection is opened for this one call and closed after the reply comes
            // back.
            WelmeRelClientTrust gateClient = new WelmeRelClientTrust();
            gateClient.ConnectTrusted();

            genericCmd = gateClient.CmdToServer(cmd);

            gateClient.Disconnect();

            return genericCmd;
        }

        /// <summary>
        /// Registers a startup script that zeroes the hidden scroll position fields ASP.NET uses to
        /// restore scrolling on postback, so the page opens at its top; the "scrollTop" key keeps
        /// it registered once per page.
        /// </summary>
        private void m_ResetScrollPosition()
        {
            string script = "var scrollX = document.getElementById('__SCROLLPOSITIONX'); " +
                "var scrollY = document.getElementById('__SCROLLPOSITIONY'); " +
                "if(scrollX != null && scrollY != null) { " +
                "\tscrollX.value = 0; " +
                "\tscrollY.value = 0; " +
                "}";
            Page.ClientScript.RegisterStartupScript(this.GetType(),
                "scrollTop", script, true);
        }

        #endregion

    }
}
