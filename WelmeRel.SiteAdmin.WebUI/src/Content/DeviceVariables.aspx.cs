/*
 * Lets an administrator manage the custom message fields in the default message namespace: list
 * and sort them, add new ones, change the locale key (shown as Unit) of double fields, export them
 * as an XML download, and delete them. Field data flows from MessageFieldReader through the lazily
 * filled CustomVariables list into rptVaraibles, whose item commands drive the changes. The hSort
 * hidden field carries the sort column across postbacks, and a field's ID travels in a hidden
 * field, a button's CommandArgument or a data attribute. Names that start with an underscore or
 * appear in the reserved table are hidden from the list and refused for new fields. Adding and
 * removing a field also send a cache clear command to the server, and the control shows one of two
 * panels: the list, or a confirmation that lists the device definition mappers still using a field
 * picked for removal.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Collections.Generic;
using Privitix.Web.UI;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Message;
using System.Threading;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Message;
using Privitix.DAO;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    /// <summary>
    /// Page content control that keeps its state in the page's controls (hSort, hidden IDs,
    /// CommandArguments) plus two fields that are filled lazily on each request and never written
    /// back across postbacks.
    /// </summary>
    public class DeviceVariables : UserControlBase, ILayoutContent
    {
        /// <summary>
        /// Panel selector for SwitchStep. The values are distinct bits (1 and 2), so SwitchStep
        /// tests them with a bitwise AND, and combining both would show both panels.
        /// </summary>
        protected enum Step
        {
            Varaibles = 1,
            RemovingUsed = 2,
        }

        /// <summary>
        /// Reserved names per source, keyed by a source label; the empty key marks names that are
        /// reserved without a source to report. Built on first use by InitReserved.
        /// </summary>
        private Dictionary<string, List<string>> m_dicReservedVariables;
        /// <summary>
        /// Cache of the visible custom fields for this request. Null means it must be reloaded;
        /// ddlEditUnit_SelectedIndexChanged sets it back to null after an update so the rebind
        /// reads fresh data.
        /// </summary>
        private List<MessageField> m_listCustomVariables;

        /// <summary>
        /// Controls declared in the markup. pnlVaraibles and pnlRemovingUsed are the two panels
        /// that SwitchStep toggles, and hSort holds the current sort as "Column" or "Column desc".
        /// </summary>
        protected Panel StatusMessagePanel;
        protected Label StatusMsgLabel;
        protected Panel ErrorMessagePanel;
        protected Label ErrorMsgLabel;
        protected Panel pnlVaraibles;
        protected HiddenField hSort;
        protected Repeater rptVaraibles;
        protected Button btnExport;
        protected Panel pnlRemovingUsed;
        protected Button btnRemoveUsedField;
        protected Button btnCancelUsedField;
        protected Repeater rptMappers;

        /// <summary>
        /// Entry point called by the hosting layout. Status and error messages are cleared on every
        /// request so that only the current action's result shows. The list is bound only on the
        /// first load; on a postback the repeater comes back from the page state and the event
        /// handlers rebind it when needed.
        /// </summary>
        public void OnLoaded(bool bIsPostBack)
        {
            try
            {
                ResetError();
                ResetMessage();
                if (!bIsPostBack)
                {
                    InitStepVariables();
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Advances the sort held in hSort through three states for the clicked column: none,
        /// ascending, descending, then none again. Example: with hSort empty, clicking Name gives
        /// "Name", a second click gives "Name desc", and a third gives "". Clicking Description
        /// while the value is "Name desc" starts over at "Description". The StartsWith test works
        /// because no column name is a prefix of another.
        /// </summary>
        public void SetSort(RepeaterCommandEventArgs e)
        {
            LinkButton lb = e.CommandSource as LinkButton;
            // Strips the arrow markers from every link button in the clicked item, which is the
            // header row. The header is then rebuilt with the right marker when InitStepVariables
            // rebinds.
            foreach (Control c in e.Item.Controls)
            {
                if (c is LinkButton)
                {
                    LinkButton clb = (LinkButton)c;
                    clb.Text = clb.Text.Replace("▼", "").Replace("▲", "");
                }
            }

            if (this.hSort.Value.StartsWith(lb.CommandArgument))
            {
                if (!this.hSort.Value.Contains(" desc"))
                {
                    this.hSort.Value = lb.CommandArgument + " desc";
                }
                else
                {
                    this.hSort.Value = string.Empty;
                }
            }
            else
            {
                this.hSort.Value = lb.CommandArgument;
            }
        }

        /// <summary>
        /// Sorts m_listCustomVariables in place using the column and direction parsed from hSort;
        /// an empty hSort leaves the loaded order unchanged. The value is -1 when hSort ends with "
        /// desc" and 1 otherwise, and each comparison result is multiplied by it to reverse the
        /// order.
        /// </summary>
        private void m_SortMessageFields()
        {
            if (this.hSort.Value != String.Empty)
            {
                string strColName = this.hSort.Value.Replace(" desc", "");
                int iDirection = this.hSort.Value.EndsWith(" desc") ? -1 : 1;
                this.m_listCustomVariables.Sort(delegate(Privitix.Message.MessageField mf1, Privitix.Message.MessageField mf2)
                {
                    // An unknown column name falls through to return 0, which treats every pair as
                    // equal.
                    switch (strColName)
                    {
                        case "Name":
                            return iDirection * mf1.Name.CompareTo(mf2.Name);
                        case "Description":
                            return iDirection * mf1.Description.CompareTo(mf2.Description);
                        case "Type":
                            return iDirection * mf1.FieldType.FullName.CompareTo(mf2.FieldType.FullName);
                        // Unit mirrors what the list displays: only double fields show a locale
                        // key, so every other type compares as an empty string and these fields
                        // sort before the double fields when ascending.
                        case "Unit":
                            {
                                string s1 = mf1.FieldType == typeof(double) ? mf1.LocaleKey : string.Empty;
                                string s2 = mf2.FieldType == typeof(double) ? mf2.LocaleKey : string.Empty;
                                return iDirection * s1.CompareTo(s2);
                            }
                    }

                    return 0;
                });
            }
        }

        /// <summary>
        /// Rebinds the list from CustomVariables, which applies the current hSort order, and shows
        /// the list panel. Every path that changes data or the sort order ends here so that the
        /// display matches the stored state.
        /// </summary>
        protected void InitStepVariables()
        {
            this.rptVaraibles.DataSource = this.CustomVariables;
            this.rptVaraibles.DataBind();

            this.SwitchStep(Step.Varaibles);
        }

        /// <summary>
        /// Central handler for the list's commands: Sort, Remove, Save (from the footer's add row)
        /// and EditUnit. Any exception thrown inside, including the validation errors from Save, is
        /// caught and shown as the error message, so a failed command leaves the list as it was.
        /// </summary>
        protected void rptVariables_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "Sort")
                {
                    this.SetSort(e);
                    this.InitStepVariables();
                }
                else if (e.CommandName == "Remove")
                {
                    // The field ID comes from the row's hidden field, which
                    // rptVariables_ItemDataBound filled from MessageField.ID.
                    HiddenField hID = e.Item.FindControl("hID") as HiddenField;
                    int iID = int.Parse(hID.Value);
                    DeviceDefinitionMapperReader reader = new DeviceDefinitionMapperReader();
                    // Finds the device definition mappers that use this field as an output field.
                    // If there are none, the field is deleted immediately; otherwise nothing is
                    // deleted yet, and the confirmation panel lists the mappers and keeps the ID
                    // for btnRemoveUsedField_Click.
                    List<DeviceDefinitionMapperBag> mappers = new List<DeviceDefinitionMapperBag>(reader.GetByOutFieldID(iID));
                    if(mappers.Count == 0)
                    {
                        this.RemoveVariable(iID);
                        this.InitStepVariables();
                    }
                    else
                    {
                        this.InitStepRemovingUsed(iID, mappers);
                    }
                }
                else if (e.CommandName == "Save")
                {
                    TextBox tbName = e.Item.FindControl("tbName") as TextBox;
                    TextBox tbDescription = e.Item.FindControl("tbDescription") as TextBox;
                    DropDownList ddlType = e.Item.FindControl("ddlType") as DropDownList;
                    DropDownList ddlLockey = e.Item.FindControl("ddlLocKey") as DropDownList;

                    // Validation runs in this order: name syntax and reserved names, a duplicate
                    // name in the default namespace, a type outside the allowed list, and an empty
                    // description. The first rule that fails throws, and the catch below shows its
                    // message, so the field is written only when all of them pass.
                    string strName = tbName.Text.Trim();

                    this.EnsureValidName(strName);

                    MessageFieldReader mfr = new MessageFieldReader();
                    if (mfr.FindMessageField(strName, MessageNamespace.GetDefaultNamespace()).HasValue)
                    {
                        throw new InvalidOperationException("Variable already exists (" + strName + ").");
                    }
                    
                    // The dropdown holds type full names such as "System.Double", which
                    // Type.GetType resolves to the type. Checking against GetAvailableTypes again
                    // rejects posted values outside the three types the dropdown offers.
                    Type type = Type.GetType(ddlType.SelectedValue);
                    if (!this.GetAvailableTypes().Contains(type.FullName))
                    {
                        throw new InvalidOperationException("Type is not available: "+type.FullName);
                    }
                    // Only double fields keep the locale key chosen in the footer dropdown. String
                    // and bool fields get their own name as the locale key, which matches
                    // ddlType_SelectedIndexChanged hiding the locale dropdown for those two types.
                    string locKey = ddlType.SelectedValue == typeof(double).FullName ? ddlLockey.SelectedValue : strName;

                    string strDescription = tbDescription.Text;
                    if (String.IsNullOrEmpty(strDescription))
                    {
                        throw new InvalidOperationException("Variable description cannot be empty.");
                    }

                    Locale locale = Privitix.Directory.Session.CurrentSession.Locale;
                    string unit = Privitix.Unit.NONE;
                    // The new field is created with ID 0 in the default namespace, with no unit
                    // (Unit.NONE); MessageFieldWriter adds it, and Update is then called on the
                    // writer. The cache clear that follows sends a Clear command for the message
                    // field cache to the server.
                    MessageField mf = new MessageField(0, MessageNamespace.GetDefaultNamespace().ID, strName, strDescription, type, unit, locKey, null, strName);

                    MessageFieldWriter writer = new MessageFieldWriter();
                    writer.Add(mf);
                    writer.Update();

                    ResetCache();

                    this.InitStepVariables();
                    this.ShowMessage("Variable has been saved (" + mf.Name + ").");
                }
                else if (e.CommandName == "EditUnit")
                {
                    //button click to Edit Unit
                    foreach (RepeaterItem ri in this.rptVaraibles.Items)
                    {
                        // Puts every double row back into display mode (locale key text and edit
                        // button shown, dropdown hidden), so at most one row is in edit mode after
                        // this command.
                        Literal lType = (Literal)ri.FindControl("lType");
                        if (lType.Text == typeof(double).FullName)
                        {
                            ((Literal)ri.FindControl("lLocKey")).Visible = true;

                            ((Button)ri.FindControl("bLocKey")).Visible = true;
                            ((DropDownList)ri.FindControl("ddlEditUnit")).Visible = false;
                        }
                    }

                    Literal lType2 = e.Item.FindControl("lType") as Literal;
                    // The row's type is read back from the literal that holds the type's full
                    // name. A non-double row returns here after the reset above, because only
                    // double fields have an editable locale key.
                    Type type = Type.GetType(lType2.Text);
                    if (type != typeof(double))
                    {
                        return;
                    }

                    Literal lName = e.Item.FindControl("lName") as Literal;

                    Literal lLockKey = e.Item.FindControl("lLocKey") as Literal;
                    lLockKey.Visible = false;

                    Button btnLocKey = e.Item.FindControl("bLocKey") as Button;
                    btnLocKey.Visible = false;

                    DropDownList ddlEditUnit = e.Item.FindControl("ddlEditUnit") as DropDownList;
                    ddlEditUnit.Visible = true;
                    // GetAvailableLocKeys returns a new list on each call, so the current key can
                    // be added to it when it is missing. Without it, setting SelectedValue to a
                    // value not in the list would throw.
                    List<string> availableLocKeys = GetAvailableLocKeys();
                    if (!availableLocKeys.Contains(lLockKey.Text))
                    {
                        availableLocKeys.Add(lLockKey.Text);
                    }
                    ddlEditUnit.DataSource = availableLocKeys;
                    ddlEditUnit.DataBind();
                    ddlEditUnit.SelectedValue = lLockKey.Text;

                    // Stores the field ID on the dropdown as data-h, because
                    // ddlEditUnit_SelectedIndexChanged receives only the dropdown and reads the ID
                    // from this attribute.
                    ddlEditUnit.Attributes.Add("data-h", ((HiddenField)e.Item.FindControl("hID")).Value);
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Fills each kind of repeater row. Data rows show one MessageField, the footer gets the
        /// add-row dropdowns, and the header gets the sort link texts with a marker for the active
        /// sort.
        /// </summary>
        protected void rptVariables_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem ri = e.Item;

            if (ri.ItemType == ListItemType.Item || ri.ItemType == ListItemType.AlternatingItem)
            {
                //List Item or Alternative List Item
                if (ri.DataItem is MessageField)
                {
                    MessageField mf = (MessageField)ri.DataItem;

                    Literal ltName = (Literal)ri.FindControl("lName");
                    ltName.Text = mf.Name;

                    Literal lDescription = (Literal)ri.FindControl("lDescription");
                    // The description is HTML-encoded before display; the type literal holds the
                    // full type name, and the EditUnit and ItemCommand code compares against it
                    // later.
                    lDescription.Text = HttpUtility.HtmlEncode(mf.Description);

                    Literal lType = (Literal)ri.FindControl("lType");
                    lType.Text = mf.FieldType.FullName;

                    Literal lLockey = (Literal)ri.FindControl("lLocKey");
                    // The locale key is shown only for double fields, and the edit button is
                    // hidden on other rows, so EditUnit can only be triggered from double rows.
                    lLockey.Text = mf.FieldType.FullName == typeof(double).FullName ? mf.LocaleKey : string.Empty;

                    if (lType.Text != typeof(double).FullName)
                    {
                        Button bLockey = (Button)ri.FindControl("bLocKey");
                        bLockey.Visible = false;
                    }

                    HiddenField hID = (HiddenField)ri.FindControl("hID");
                    hID.Value = mf.ID.ToString();

                    Button btnRemove = (Button)ri.FindControl("btnRemove");
                    Button btnNo = (Button)ri.FindControl("btnNo");
                    Button btnYes = (Button)ri.FindControl("btnYes");

                    // Both buttons end their onclick with return false, so clicking btnRemove or
                    // btnNo does not post back by itself. They call the client-side Confirm
                    // routine with the three client IDs, passing true from btnRemove and false
                    // from btnNo.
                    btnRemove.Attributes.Add("onclick", "javascript:Privitix.DeviceVariable.Confirm(true, '" + btnRemove.ClientID + "', '" + btnYes.ClientID + "', '" + btnNo.ClientID + "'); return false;");
                    btnNo.Attributes.Add("onclick", "javascript:Privitix.DeviceVariable.Confirm(false, '" + btnRemove.ClientID + "', '" + btnYes.ClientID + "', '" + btnNo.ClientID + "'); return false;");
                }
            }
            else if (ri.ItemType == ListItemType.Footer)
            {
                //Footer
                DropDownList ddlType = ri.FindControl("ddlType") as DropDownList;
                // The footer's type choices come from the same list that Save uses to validate the
                // posted type.
                ddlType.DataSource = GetAvailableTypes();
                ddlType.DataBind();

                DropDownList ddlLocKey = ri.FindControl("ddlLocKey") as DropDownList;
                var listLocKey = GetAvailableLocKeys();
                ddlLocKey.DataSource = listLocKey;
                ddlLocKey.DataBind();
                // NUMBER_DECIMAL_1 is preselected only if the locale offers it, because setting
                // SelectedValue to a missing item would throw.
                if (listLocKey.Contains("NUMBER_DECIMAL_1"))
                {
                    ddlLocKey.SelectedValue = "NUMBER_DECIMAL_1";
                }
            }
            else if (ri.ItemType == ListItemType.Header)
            {
                // Each header link is found by its "lb" + column name ID and gets ▲ when hSort is
                // exactly the column (ascending) or ▼ when it is "column desc". These are the
                // arrows that SetSort strips.
                string[] strCols = new string[] { "Name", "Description", "Type", "Unit" };
                foreach (string str in strCols)
                {
                    LinkButton lb = ri.FindControl("lb" + str) as LinkButton;
                    lb.Text = str;
                    if (this.hSort.Value == str)
                    {
                        lb.Text += "▲";
                    }
                    else if (this.hSort.Value == str + " desc")
                    {
                        lb.Text += "▼";
                    }
                }
            }
        }

        /// <summary>
        /// Saves a new locale key for one double field. The ID comes from the data-h attribute set
        /// by the EditUnit command. The field must exist and be part of CustomVariables, so
        /// underscore-prefixed or reserved fields cannot be changed through this dropdown. The
        /// write goes through a MessageFieldWraperWriter built from the stored field; the cached
        /// list is then cleared so the rebind shows the new value.
        /// </summary>
        protected void ddlEditUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlEditUnit = sender as DropDownList;

            MessageFieldReader mfReader = new MessageFieldReader();
            MessageField? mf = mfReader.FindMessageField(int.Parse(ddlEditUnit.Attributes["data-h"]));
            if (!mf.HasValue || !this.CustomVariables.Contains(mf.Value))
            {
                throw new InvalidDataException("Invalid message field.");
            }

            MessageFieldWraperWriter mfWriter = new MessageFieldWraperWriter(mf);
            mfWriter.LocaleKey = ddlEditUnit.SelectedValue;
            mfWriter.Update();

            this.m_listCustomVariables = null;
            this.InitStepVariables();
        }

        /// <summary>
        /// Shows the locale key dropdown in the add row only for double; string and bool hide and
        /// disable it. The dropdown is looked up through ddlType's parent, which is the footer
        /// item, so it finds the sibling control in the same row.
        /// </summary>
        protected void ddlType_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlType = (DropDownList)sender;
            DropDownList ddlLocKey = (DropDownList)ddlType.Parent.FindControl("ddlLocKey");
            if (ddlType.SelectedValue == typeof(bool).FullName || ddlType.SelectedValue == typeof(string).FullName)
            {
                ddlLocKey.Enabled = false;
                ddlLocKey.Visible = false;
            }
            else
            {
                ddlLocKey.Enabled = true;
                ddlLocKey.Visible = true;
            }
        }

        /// <summary>
        /// Streams all visible custom fields (current sort order applied) to the browser as
        /// message_fields.xml. Each field is wrapped in a MessageFieldWraperWriter for the template
        /// exporter, which writes into a memory stream; the stream is rewound to position 0 so the
        /// reader starts at the beginning, and its text is written to the response. Response.End
        /// then finishes the response.
        /// </summary>
        protected void btnExport_Click(object sender, EventArgs e)
        {
            var writers = this.CustomVariables.ConvertAll<MessageFieldWraperWriter>(delegate(MessageField mf)
            {
                return new MessageFieldWraperWriter(mf);
            });

            Privitix.Templating.TemplateExporter exporter = new Privitix.Templating.TemplateExporter(writers.ToArray());
            using (MemoryStream stream = new MemoryStream())
            {                
                exporter.Export(stream);
                Response.Clear();
                Response.ContentType = "application/octet-stream";
                Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.xml\"", "message_fields"));
                Response.Flush();
                stream.Position = 0;
                using(StreamReader sr = new StreamReader(stream))
                {
                    string strContent = sr.ReadToEnd();
                    Response.Write(strContent);   
                }
                Response.End();                
            }

			MessageFieldReader.GetReader().Reset();
        }

        /// <summary>
        /// Shows the confirmation panel for a field that mappers still use. The field ID is stored
        /// in the confirm button's CommandArgument so that btnRemoveUsedField_Click gets it on the
        /// next postback.
        /// </summary>
        protected void InitStepRemovingUsed(int iID, List<DeviceDefinitionMapperBag> mappers)
        {
            this.btnRemoveUsedField.CommandArgument = iID.ToString();

            this.rptMappers.DataSource = mappers;
            this.rptMappers.DataBind();

            this.SwitchStep(Step.RemovingUsed);
        }

        /// <summary>
        /// Deletes the field whose ID was stored by InitStepRemovingUsed without checking the
        /// mappers again, then returns to the rebound list. A failure shows the error and leaves
        /// the confirmation panel visible.
        /// </summary>
        protected void btnRemoveUsedField_Click(object sender, CommandEventArgs e)
        {
            try
            {
                int iID = int.Parse((string)e.CommandArgument);
                this.RemoveVariable(iID);

                this.InitStepVariables();
            }
            catch(Exception ex)
            {
                this.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Goes back to the list panel without rebinding; the list still shows the items restored
        /// from the page state.
        /// </summary>
        protected void btnCancelUsedField_Click(object sender, EventArgs e)
        {
            this.SwitchStep(Step.Varaibles);
        }

        protected void rptMappers_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem ri = e.Item;

            if (ri.ItemType == ListItemType.Item || ri.ItemType == ListItemType.AlternatingItem)
            {
                // Each confirmation row reads "ApplicationName: Name" for one mapper that uses the
                // field.
                DeviceDefinitionMapperBag mapper = (DeviceDefinitionMapperBag)ri.DataItem;
                Literal lMapper = (Literal)ri.FindControl("lMapper");
                lMapper.Text = mapper.ApplicationName + ": " + mapper.Name;
            }
        }

        #region Protected Methods

        /// <summary>
        /// Sends the remove command for the field ID to the server over a trusted TCP connection,
        /// disconnects, then clears the server-side message field cache and sets the status
        /// message. Callers rebind the list afterwards.
        /// </summary>
        protected void RemoveVariable(int iID)
        {
            WelmeRel.Online.Directory.Command.RemoveMessageFieldCmdBuilder builder = new WelmeRel.Online.Directory.Command.RemoveMessageFieldCmdBuilder(iID);
            WelmeRel.Online.Net.Tcp.WelmeRelClientTrust client = new WelmeRel.Online.Net.Tcp.WelmeRelClientTrust();

            client.ConnectTrusted();

            client.CmdToServer(builder);

            client.Disconnect();

            this.ResetCache();

            this.ShowMessage("Variable has been deleted.");
        }

        protected void ResetCache()
        {
            // Builds a Clear action for the message field cache and sends it to the NMEA TCP port
            // at the service address, connecting as "TRUST" with the current session's user name.
            Privitix.Nmea.Command.Cache cache = new Privitix.Nmea.Command.Cache(new MessageFieldReader(), Privitix.Nmea.Command.ICacheAction.Clear, null);
            WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());

            client.Connect("TRUST", Privitix.Directory.Session.CurrentSession.User.Username, null);
            client.CmdToServer(cache);
            
            client.Disconnect();
        }
        
        /// <summary>
        /// Loads the default namespace's fields once per request, then removes those whose names
        /// start with "_" or match a reserved name (matched case-insensitively after trimming), so
        /// only user-defined variables are shown. It re-sorts by hSort on every access, so a sort
        /// change applies even when the list is already loaded.
        /// </summary>
        protected List<MessageField> CustomVariables
        {
            get
            {
                if (this.m_listCustomVariables == null)
                {
                    this.m_listCustomVariables = new List<MessageField>(new MessageFieldReader().GetMessageFieldByNamespace(MessageNamespace.GetDefaultNamespace().Name));
                    this.m_listCustomVariables.RemoveAll(delegate(MessageField mf)
                    {
                        return mf.Name.StartsWith("_") || this.WhereIsReserved(mf.Name) != null;
                    });
                }
                this.m_SortMessageFields();
                
                return m_listCustomVariables;
            }
        }

        /// <summary>
        /// The only field types offered when adding and accepted by Save, given as full names:
        /// double, string and bool.
        /// </summary>
        protected List<string> GetAvailableTypes()
        {
            List<string> listTypes = new List<string>();
            listTypes.Add(typeof(double).FullName);
            listTypes.Add(typeof(string).FullName);
            listTypes.Add(typeof(bool).FullName);
            return listTypes;
        }

        /// <summary>
        /// Returns the measurement keys of the current session's locale, leaving out the listed
        /// date, time and time-span format keys, and sorted with the default string comparer. A new
        /// list is built on each call, so callers may change it.
        /// </summary>
        private List<string> GetAvailableLocKeys()
        {
            List<string> removedLocKeys = new List<string>(new string[]{"LONG_DATE","SHORT_DATE","SHORT_DATE_TIME","FULL_DATE_TIME","MONTH_DAY","SHORT_TIME","LONG_TIME","YEAR_MONTH","SHORT_TIME_SPAN","LONG_TIME_SPAN"});

            var locKeys = new List<string>();
            foreach (string key in Privitix.Directory.Session.CurrentSession.Locale.Measurement.Measures.Keys)
                if (!removedLocKeys.Contains(key))
                    locKeys.Add(key);

            locKeys.Sort();
            return locKeys;
        }

        /// <summary>
        /// Throws ArgumentException with a user-facing message unless the name is non-empty, starts
        /// with an ASCII letter, uses only ASCII letters, digits and '_', and is not reserved. For
        /// example, "9lives" fails the first-letter rule, "Fuel-Level" fails the character rule,
        /// and "speed" matches "Speed" case-insensitively, so it is refused as "available in Core".
        /// </summary>
        protected void EnsureValidName(string strVariableName)
        {
            if (String.IsNullOrEmpty(strVariableName))
            {
                throw new ArgumentException("Variable name cannot be empty");
            }

            char start = strVariableName[0];
            if (!((start >= 'A' && start <= 'Z') || (start >= 'a' && start <= 'z')))
            {
                throw new ArgumentException("Variable name can only start with English letter");
            }

            if (strVariableName.StartsWith("_"))
            {
                throw new ArgumentException("Variable name cannot start with _");
            }

            foreach (char c in strVariableName)
            {
                if (!(c >= '0' && c <= '9' || c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c == '_'))
                {
                    throw new ArgumentException("Only English letters, numbers and '_' are allowed in varaible name.");
                }
            }

            // A null result means the name is free. The empty key means the name is reserved with
            // no source to name (for example "PictureName"); any other key is reported as the
            // place where the variable already exists.
            string strNamespace = this.WhereIsReserved(strVariableName);
            if (strNamespace != null)
            {
                if (strNamespace == string.Empty)
                {
                    throw new ArgumentException("Variable name is reserved: " + strVariableName);
                }

                throw new ArgumentException("Variable (" + strVariableName + ") is available in " + strNamespace + ".");
            }
        }

        /// <summary>
        /// Prefixes the text with "Error: " and shows the error panel. ResetError hides the panel
        /// again at the start of the next request.
        /// </summary>
        protected void ShowError(string strError)
        {
            this.ErrorMsgLabel.Text = "Error: " + strError;
            this.ErrorMessagePanel.Visible = true;

            this.Page.MaintainScrollPositionOnPostBack = false;
            this.Page.MaintainScrollPositionOnPostBack = true;
        }

        protected void ResetError()
        {
            this.ErrorMsgLabel.Text = string.Empty;
            this.ErrorMessagePanel.Visible = false;
        }

        protected void ShowMessage(string strMessage)
        {
            this.StatusMsgLabel.Text = strMessage;
            this.StatusMessagePanel.Visible = true;
        }

        protected void ResetMessage()
        {
            this.StatusMsgLabel.Text = string.Empty;
            this.StatusMessagePanel.Visible = false;
        }

        /// <summary>
        /// Hides both panels, then shows each panel whose bit is set in step, so exactly the panels
        /// asked for are visible.
        /// </summary>
        protected void SwitchStep(Step step)
        {
            this.pnlVaraibles.Visible = false;
            this.pnlRemovingUsed.Visible = false;

            if ((step & Step.Varaibles) == Step.Varaibles)
            {
                pnlVaraibles.Visible = true;
            }

            if ((step & Step.RemovingUsed) == Step.RemovingUsed)
            {
                this.pnlRemovingUsed.Visible = true;
            }
        }

        /// <summary>
        /// Returns the key of the first reserved list that contains the trimmed name, compared
        /// case-insensitively with the invariant culture, or null if no list contains it. The
        /// empty-string key is a valid result distinct from null, so callers must check for null
        /// first.
        /// </summary>
        protected string WhereIsReserved(string strName)
        {
            strName = strName.Trim();
            this.InitReserved();
            foreach (KeyValuePair<string, List<string>> pair in this.m_dicReservedVariables)
            {
                foreach (string strVarName in pair.Value)
                {
                    if (string.Compare(strVarName.Trim(), strName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        return pair.Key;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the reserved-name table only once per instance. "Core" and the two plugin keys
        /// name where a variable comes from, and the empty key holds names reserved without a
        /// source. Some entries contain spaces and cannot pass EnsureValidName anyway; they still
        /// matter for hiding existing fields in CustomVariables.
        /// </summary>
        protected void InitReserved()
        {
            if (this.m_dicReservedVariables == null)
            {
                this.m_dicReservedVariables = new Dictionary<string, List<string>>();
                this.m_dicReservedVariables["Core"] = new List<string>(new string[] { "Alarm", "Barcode"
                                                                                    , "Battery Voltage", "BatteryLevel"
                                                                                    , "Cargo Temperature", "ChatMessage"
                                                                                    , "Clock", "Crash"
                                                                                    , "CustomAnalog1", "CustomAnalog2", "CustomAnalog3", "CustomAnalog4"
                                                                                    , "CustomBoolean1", "CustomBoolean2", "CustomBoolean3", "CustomBoolean4"
                                                                                    , "CustomString", "CustomString2", "CustomString3", "CustomString4"
                                                                                    , "Distance"
                                                                                    , "Door open"
                                                                                    , "Engine on"
                                                                                    , "FirmwareVersion", "Fuel level"
                                                                                    , "HDOP"
                                                                                    , "HighTemperature", "Humidity"
                                                                                    , "IButton"
                                                                                    , "Ignition"
                                                                                    , "Indoor Temperature"
                                                                                    , "JobAssignmentState"
                                                                                    , "Left GEO fence"
                                                                                    , "Low Battery", "LowTemperature"
                                                                                    , "Man down"
                                                                                    , "Motion"
                                                                                    , "Odometer", "OdometerAcc"
                                                                                    , "Oil Pressure", "Oil Temperature"
                                                                                    , "OnDuty"
                                                                                    , "Outdoor Temperature"
                                                                                    , "Parking"
                                                                                    , "PowerOff", "PowerOn"
                                                                                    , "Pressure"
                                                                                    , "RFID", "Refrigerator", "Reset"
                                                                                    , "SOS", "SatelliteCount"
                                                                                    , "Speed", "Speed limit"
                                                                                    , "Temperature"
                                                                                    , "Tilt"
                                                                                    , "Tire Pressure"
                                                                                    , "Voltage"
                                                                                    , "Volume"
                                                                                    , "_Odometer", "RFID_Attached", "RFID_Detached"});
                this.m_dicReservedVariables["Varpack1 Plugin"] = new List<string>(new string[]{ "Engine RPM", "Throttle Position", "VIN", "MIL", "Trouble Code Count"
                                                                                    , "Calculated Engine Load", "Engine Coolant Temperature", "Fuel Rail Pressure", "Intake Manifold Pressure", "Ignition Timing Advance 1"
                                                                                    , "Intake Air Temperature", "Mass Flow Sensor"
                                                                                    , "Run Time Engine Start", "Control Module Voltage", "Absolute Load Value", "Power Take Off Status", "Distance MIL", "Distance DTC Cleared"
                                                                                    , "Duration MIL", "Duration DTC Cleared", "Total Engine Hours", "Load Current RPM", "Actual Engine Torque", "Fuel Temperature", "Boost Pressure"
                                                                                    , "Intake Manifold 1 Temperature", "Total Fuel Used", "Fuel Delivery Pressure", "Engine Oil Pressure", "Fuel Rate"
                                                                                    , "Accelerator Pedal Position", "Trouble Codes", "DTC Freeze Frame", "DTC Warmups Count"
                                                                                    , "Fuel System Status", "Oxygen Sensors Present", "Oxygen Sensors Voltage", "Short Term Fuel Trim"
                                                                                    , "OBD Standard", "Fuel Rail Pressure Relative", "Fuel Rail Pressure Diesel", "Commanded EGR", "EGR Error", "Commanded Evaporative Purge"
                                                                                    , "Evaporative System Vapor Pressure", "Barometric Pressure", "Monitor Status", "Commanded Equivalence Ratio", "Commanded TAC"
                                                                                    , "Relative Throttle Position", "Ambient Air Temperature", "Instantaneous Fuel Economy", "Average Fuel Economy", "Trip Distance"
                                                                                    , "Wheel Based Speed", "Cruise Control Set Speed", "Cruise Control States", "Cruise Control Brake", "PTO State"
                                                                                    , "Power Takeoff Oil Temperature", "Power Takeoff Speed", "Power Takeoff Set Speed", "PTO Info", "Engine Oil Level", "Coolant Pressure"
                                                                                    , "Coolant Level", "Maximum Speed Limit", "Cruise Control High Set Limit Speed", "Cruise Control Low Set Limit Speed", "Serial Number"
                                                                                    , "Unit Number", "Trailer Weight", "Cargo Weight", "Total Vehicle Hours", "Total Power Takeoff Hours", "ABS ASR EBS Info", "Brake Pedal Position", "Seat Belt Status"
                                                                                    , "Fuel Type", "Alcohol Fuel Percent", "Evap System Vapour Pressure Absolute", "Evap System Vapour Pressure", "Fuel Rail Pressure Absolute"
                                                                                    , "Hybrid Battery Pack Remaining Life", "Engine Oil Temperature", "Fuel Injection Timing", "Driver Demand Engine Percent Torque", "Auxiliary Inputs Outputs"
                                                                                    , "Mass Air Flow Sensor B", "Engine Coolant Temp 2", "Intake Air Temperature Sensor 2"
                                                                                    , "Exhaust Pressure 1", "Exhaust Pressure 2", "Turbocharger RPM A", "Turbocharger RPM B", "Total Idle Fuel Used", "Total Idle Run Time", "Total Run Time With PTO Active", "NOx Sensor 1", "NOx Sensor 2"
                                                                                    , "Total Idle Time"});
                this.m_dicReservedVariables["Varpack2 Plugin"] = new List<string>(new string[] { "EventCode", "EventCodeS"
                                                                                    , "ReportID"
                                                                                    , "ErrorNumber", "ErrorLevel"
                                                                                    , "DeviceModel", "HardwareVersion"
                                                                                    , "Acceleration", "HarshBreaking", "HarshAcceleration", "HarshTurning"
                                                                                    , "AccelerationDigital", "HarshBreakingDigital", "HarshAccelerationDigital", "HarshTurningDigital"
                                                                                    , "FuelRate", "KeyPad", "DriverID", "MCC", "MNC", "LAC", "CellID", "GsmSignalLevel", "Roaming"
                                                                                    , "Temperature2", "Temperature3", "Temperature4", "GPS Failure", "GPS Antenna Cut", "GPS Antenna Voltage"
                                                                                    , "PowerCut", "PowerLow", "Alarm2", "Alarm3", "Alarm4", "Input1", "Input2", "Input3", "Input4"
                                                                                    , "Output1", "Output2", "Output3", "Output4", "Immobilizer", "Aircondition", "Vibration"
                                                                                    , "Speeding", "Towing", "Shock", "Tamper", "EngineRPM", "VIN"
                                                                                    , "GG_SpeedLimitValue", "GG_TopSpeed", "GG_DriverStatus"});
                this.m_dicReservedVariables[string.Empty] = new List<string>(new string[] { "PictureName"
                                                                                			});
            }
        }

        #endregion
    }
}
