/*
 * Lets an administrator pick a device protocol, browse its commands, and create, copy, edit or
 * delete template commands made of ordered steps, then attach them to that protocol's device
 * definitions. Protocol selection rebinds the command list, and command selection rebinds the form
 * through m_Bind_Form and the alias list through m_Bind_BuiltInCommands. Step editing switches the
 * page between the command view and the step editor by flipping the visibility of every control in
 * commandControls. ViewState carries the selected command ID, the step under edit, the insert
 * flags and the advanced-panel state across postbacks. Writes run inside an AutoTransaction, after
 * which the form is rebound and the command cache is cleared through the hosting page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NLog;

using WelmeRel.WebControls;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Template;
using Privitix.Text;
using TemplateParser = Privitix.Text.TemplateParser;
using Privitix.DAO;
using Privitix.Web.UI;
using Privitix.Collections;
using System.Collections;
using System.Globalization;

namespace WelmeRel.SiteAdmin.WebUI.Content
{
    /// <summary>
    /// The ILayoutContent member OnLoaded is where the control list is built and, on first load,
    /// the initial bindings run; every other method is reached from control events or from those
    /// bindings.
    /// </summary>
    public class DeviceCommand : UserControlBase, ILayoutContent
    {
        /// <summary>
        /// Shared by all instances; each handler's catch block logs the exception with its type
        /// name as the message before showing the text to the user.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Controls that are hidden while a step is being edited and shown again when editing ends.
        /// Instance fields do not survive a postback, so OnLoaded rebuilds this array on every
        /// request before any handler can use it.
        /// </summary>
        Control[] commandControls;

        /// <summary>
        /// In this class the status and error panels are only ever made visible, by ShowSuccess and
        /// ShowError; nothing here hides them again.
        /// </summary>
        protected Panel StatusMessagePanel;
        protected Label StatusMsgLabel;
        protected Panel ErrorMessagePanel;
        protected Label ErrorMsgLabel;
        protected DropDownList ddProtocols;
        protected DropDownList ddCommands;
        protected Button addCommandButton;
        protected Panel NamePanel;
        protected TextBox txtCommandName;
        protected CustomValidator CustomValidatorCommandName;
        protected Panel DescriptionPanel;
        protected TextBox txtCommandDescription;
        protected CustomValidator CustomValidatorCommandDescription;
        protected Panel TemplatePanel;
        protected Repeater RepeaterTags;
        protected Panel PreviewPanel;
        protected Label lblTemplatePreview;
        /// <summary>
        /// The step editor, shown by m_prepareEditControls and hidden by m_tearDownEditControls.
        /// </summary>
        protected Panel EditStepPanel;
        protected HtmlTable EditStepTable;
        protected TextBox txtCommandTemplate;
        /// <summary>
        /// Primary transport for a step; TransportTwoDropDown holds the fallback and gets an extra
        /// empty-valued item that means no second attempt.
        /// </summary>
        protected DropDownList TransportOneDropDown;
        protected DropDownList TransportTwoDropDown;
        protected TextBox DescriptionTextBox;
        protected Panel AdvancedPanel;
        protected CheckBox RegExpCheckBox;
        protected TextBox RegExpTextBox;
        /// <summary>
        /// Transports on which an acknowledgement is awaited; the item Text, not the Value, is what
        /// gets saved and compared.
        /// </summary>
        protected CheckBoxList TransportsCheckBoxList;
        /// <summary>
        /// When checked, AckTimeoutTextBox holds a timeout in whole minutes, which GetAckTimeoutSec
        /// converts to seconds on save.
        /// </summary>
        protected CheckBox AckTimeoutCheckbox;
        protected TextBox AckTimeoutTextBox;
        protected Panel AckTimeoutPanel;
        protected RadioButton AckTimeoutRBCancelCmd;
        protected RadioButton AckTimeoutRBSkipStep;
        protected RadioButton AckTimeoutRBRetryStep;
        protected TextBox AckTimeoutRetryTextBox;
        protected Button HideAdvancedButton;
        protected Button ShowAdvancedButton;
        protected Button SaveStepButton;
        protected Button CancelStepButton;
        protected Button PreviewStepButton;
        protected CustomValidator CustomValidatorTemplateCommand;
        protected Panel AddStepPanel;
        protected Button AddStepButton;
        protected Panel AliasPanel;
        protected CheckBox AliasCheckBox;
        /// <summary>
        /// Lists only commands whose names begin with an underscore; the selected one is the
        /// built-in command that the current command is aliased to.
        /// </summary>
        protected DropDownList BuiltInCommands;
        protected Panel RightsPanel;
        protected RadioButtonList AdminRadio;
        protected Panel PanelQueueMode;
        protected RadioButtonList QueueModeRadio;
        protected Panel DevicesPanel;
        protected CheckBoxList DeviceTypesCheckBoxList;
        protected Button SaveCommandButton;
        protected Button DeleteCommandButton;
        protected Button CopyCommandButton;
        /// <summary>
        /// Hidden again by every call to m_Bind_Form, so the copy prompt closes whenever the form
        /// is rebound.
        /// </summary>
        protected PlaceHolder CopyCommandPlaceHolder;
        protected TextBox txtCopyCommandName;
        protected Button DoCopyCommandButton;
        protected Button CancelCopyCommandButton;

        public void OnLoaded(bool bIsPostBack)
        {
            // Must run before any handler that calls m_prepareEditControls or
            // m_tearDownEditControls, since both loop over this array. The order of the entries
            // does not matter.
            commandControls = new Control[] {AddStepPanel, DevicesPanel, DeleteCommandButton, SaveCommandButton, AliasPanel, RightsPanel, PanelQueueMode, CopyCommandButton }; 

            try
            {
                // On postbacks the lists are left as restored from ViewState, so posted selections
                // and event handlers see the same items that were rendered.
                if (!bIsPostBack)
                {
                    m_Bind_ddProtocols();
                    // Calling the handler directly with ddProtocols as sender cascades into
                    // binding the commands and the form for whichever protocol is selected after
                    // binding. The null EventArgs is harmless because the handler never reads it.
                    ddProtocols_SelectedIndexChanged(ddProtocols, null);
                }

            }
            catch (System.Exception ex)
            {
                // The exception is logged and its message shown, and the page goes on rendering
                // whatever state was reached.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex.Message);
            }
        }

        /* Stores the ID of the command in ViewState so that we remember selection after a postback.
         * IMPORTANT: When setting this property, also set the selected index of the ddCommands drop
         * down list. */
        protected int SelectedCommandID
        {
            get
            {
                // A missing entry reads as 0, which the rest of the class treats as no command
                // selected or a new, unsaved command.
                object o = ViewState["SelectedCommandID"];
                return (o == null ? 0 : (int)o);
            }
            set
            {
                ViewState["SelectedCommandID"] = value;
                // Invariant culture keeps the string matching the list item values, e.g. 1234
                // becomes "1234" with no group separators.
                string strValue = value.ToString(CultureInfo.InvariantCulture);
                if (ddCommands != null)
                {
                    if (ddCommands.SelectedValue != strValue)
                    {
                        // The selection only moves when the value exists in the list, so setting 0
                        // or an ID not yet bound leaves the drop-down as it is while ViewState
                        // still changes.
                        if (ddCommands.Items.FindByValue(strValue) != null)
                        {
                            ddCommands.SelectedValue = strValue;
                        }
                    }
                }
            }
        }


        // Reading
        protected void ddProtocols_SelectedIndexChanged(Object sender, System.EventArgs e)
        {
            // Order matters: step state is reset first, then the commands are rebound, then the
            // command handler rebuilds the form for the new selection.
            try
            {
                /*
                 * Resets view state so that when we click on command steps, and then change protocol, we don't end
                 * up editing a new command/step.
                 */
                m_ResetStepViewState();

                // SelectedIndex changed on protocols drop down.
                DropDownList senderDropDown = (DropDownList)sender;
                // Rebinding replaces the command list with the sorted commands of the selected
                // protocol.
                m_Bind_ddCommands(senderDropDown.SelectedValue);
                // Cascades into the command handler so the form reflects whichever item the
                // rebuilt list now has selected.
                ddCommands_SelectedIndexChanged(ddCommands, EventArgs.Empty);
                HidePreview();

            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex.Message);
            }
        }

        // Reading
        protected void ddCommands_SelectedIndexChanged(Object sender, System.EventArgs e)
        {
            try
            {
                // Clears any insert or edit-step state left from the previous command, so a later
                // save cannot write a step into the wrong command.
                m_ResetStepViewState();

                //SelectedIndex changed on commands drop down.
                DropDownList senderDropDown = (DropDownList)sender;

                int iCommandID = 0;
                string strProtocolID = ddProtocols.SelectedValue;

                // Leaves step-edit mode and restores the command-level controls before the form is
                // rebound.
                m_tearDownEditControls();

                // Existing commands are not renamed here; the name panel is shown only by
                // AddCommandButton_Click for a new command.
                NamePanel.Visible = false;
                // An empty list has an empty SelectedValue, so TryParse fails and the form and
                // alias list keep their previous content.
                if (int.TryParse(senderDropDown.SelectedValue, out iCommandID))
                {
                    SelectedCommandID = iCommandID;
                    m_Bind_Form(iCommandID, strProtocolID);

                    // The alias drop-down is filled from every command the reader returns for the
                    // protocol, then narrowed by filter_template_commands.
                    var cmdReader = new GateCmdReader();
                    IList<GateCmd> allCmds = new List<GateCmd>(cmdReader.GetByProtocol(strProtocolID, true));
                    m_Bind_BuiltInCommands(allCmds, strProtocolID);
                }
                HidePreview();
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex.Message);
            }
        }

        protected void AddCommandButton_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                /*
                 * Resets view state so that when we click on command steps, and then change protocol, we don't end
                 * up editing a new command/step.
                 */
                m_ResetStepViewState();

                // ID 0 marks the form as describing a new, unsaved command; the command is only
                // created when its first step is saved.
                SelectedCommandID = 0;
                string strProtocolID = ddProtocols.SelectedValue;

                m_tearDownEditControls();

                // With ID 0, m_Bind_Form clears the name, description and template, sets both
                // radios to "No" and sets StepIdUnderEdit to -1.
                m_Bind_Form(SelectedCommandID, strProtocolID);

                NamePanel.Visible = true;

                // Opens the step editor straight away. Saving that first step through m_doSaveStep
                // creates the command and then reads it back by the step's CommandID.
                AddStepButton_Click(sender, e);

                // FocusExt the name fieldt.
                txtCommandName.Focus();
                HidePreview();
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex.Message);
            }

        }

        /// <summary>
        /// Evaluates a template without touching stored data: a TemplateParser resolves variables
        /// through parser_ResolveVariable, a ScriptParser evaluates the expression, and the result
        /// is shown in the preview panel.
        /// </summary>
        private void m_previewStep(string strTemplate)
        {
            TemplateParser parser = new TemplateParser();
            // Each variable name the parser meets is looked up through this handler rather than
            // from any real device or protocol record.
            parser.ResolveVariable += new TemplateParser.ResolveVariableHandle(parser_ResolveVariable);
            ScriptParser scriptParser = new ScriptParser(new TemplateResolver(parser));

            // The text is HTML-encoded first and only then are spaces replaced. Reversing the
            // order would escape the ampersand in "&nbsp;". The replacement keeps runs of spaces
            // visible in the label, since HTML would otherwise collapse them.
            ShowPreview(HttpUtility.HtmlEncode(scriptParser.ParseExpression(strTemplate)).Replace(" ", "&nbsp;"));
        }

        /// <summary>
        /// Matches the variable name case-insensitively against a fixed table and returns a
        /// TemplateVariable holding a fixed string value and a declared type; any name not in the
        /// table returns null.
        /// </summary>
        private TemplateVariable parser_ResolveVariable(TemplateParser parser, string strName)
        {
            TemplateVariable tmplVariable = null;

            switch (strName.ToLowerInvariant())
            {
                case "deviceimei":
                    tmplVariable = new TemplateVariable(strName, "35930200541954114", typeof(string));
                    break;
                case "smsproxyphonenumber":
                    tmplVariable = new TemplateVariable(strName, "+1555777777", typeof(string));
                    break;
                case "devicephonenumber":
                    tmplVariable = new TemplateVariable(strName, "+155512345", typeof(string));
                    break;
                case "userphonenumber":
                    tmplVariable = new TemplateVariable(strName, "+155554321", typeof(string));
                    break;
                case "protocolhostname":
                    tmplVariable = new TemplateVariable(strName, "myserver.example", typeof(string));
                    break;
                case "protocolipaddress":
                    tmplVariable = new TemplateVariable(strName, "203.0.113.65", typeof(string));
                    break;
                case "protocolporttcp":
                // Both port names fall through to the same case and get the same value.
                case "protocolportudp":
                    tmplVariable = new TemplateVariable(strName, "30175", typeof(int));
                    break;
                case "transport":
                    tmplVariable = new TemplateVariable(strName, "tcp", typeof(string));
                    break;
                case "timefilter":
                    tmplVariable = new TemplateVariable(strName, "60", typeof(int));
                    break;
                case "smstimefilter":
                    tmplVariable = new TemplateVariable(strName, "900", typeof(int));
                    break;
                case "distancefilter":
                    tmplVariable = new TemplateVariable(strName, "0", typeof(int));
                    break;
                case "directionfilter":
                    tmplVariable = new TemplateVariable(strName, "40", typeof(int));
                    break;
                case "motion":
                    tmplVariable = new TemplateVariable(strName, "0", typeof(int));
                    break;
                case "gprsapn":
                    tmplVariable = new TemplateVariable(strName, "Internet", typeof(string));
                    break;
                case "gprsusername":
                    tmplVariable = new TemplateVariable(strName, "guest", typeof(string));
                    break;
                case "gprspassword":
                    tmplVariable = new TemplateVariable(strName, "guest", typeof(string));
                    break;
                case "gprsdns1":
                    tmplVariable = new TemplateVariable(strName, "10.0.0.1", typeof(string));
                    break;
                case "gprsdns2":
                    tmplVariable = new TemplateVariable(strName, "10.0.0.2", typeof(string));
                    break;
                case "devicepassword":
                    tmplVariable = new TemplateVariable(strName, "123456", typeof(string));
                    break;
                // Unknown names leave tmplVariable null, and that null is what the parser
                // receives.
                default:
                    break;

            }
            return tmplVariable;
        }

        protected void DeleteCommandButton_Click(System.Object sender, System.EventArgs e)
        {
            try
            {
                // ID 0 means nothing is selected, which is reported as an error below instead of
                // deleting anything.
                int iCommandID = SelectedCommandID;
                GateCmd senderCommand = null;
                GateCmdReader reader = new GateCmdReader();

                if (iCommandID != 0)
                {
                    senderCommand = reader.GetByCommandID(iCommandID);
                    string strCommandName = senderCommand.Namespace;

                    // GetType() is compared exactly, so only objects whose runtime type is
                    // TemplateCmdExe itself pass; any other command type is refused with the
                    // message below.
                    if (senderCommand.GetType() != typeof(TemplateCmdExe))
                    {
                        throw new System.InvalidOperationException("Only Template commands can be edited here");
                    }

                    using (AutoTransaction t = new AutoTransaction())
                    {
                        TemplateCmdWriter w = new TemplateCmdWriter();
                        // The bag carries only the command's namespace and name; RemoveTemplate is
                        // given that pair to identify the template to remove.
                        TemplateCmdStepBag s = new TemplateCmdStepBag(senderCommand.Namespace, senderCommand.Name, null, null, null, null);
                        w.RemoveTemplate(s);
                        // Commit happens only if RemoveTemplate did not throw; on an exception the
                        // using block ends without it.
                        t.Commit();
                    }
                    // Rebinds the protocol so the deleted command disappears from the list and the
                    // form shows whatever is selected next.
                    ddProtocols_SelectedIndexChanged(ddProtocols, null);
                    ShowSuccess("Command deleted");
                    HidePreview();
                    // Cleared after the commit so the cache cannot be refilled from data the
                    // transaction had not yet written.
                    m_ResetCmdCache();
                }
                else
                {
                    ShowError("No command selected");
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex.Message);
            }
        }

        protected void SaveCommandButton_Click(System.Object sender, System.EventArgs e)
        {
            // Only the name and template validators are consulted before saving.
            if (CustomValidatorCommandName.IsValid && CustomValidatorTemplateCommand.IsValid)
            {
                try
                {
                    m_doSaveCommand();
                }
                catch (System.Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    ShowError(ex.Message);
                }
            }
        }

        // "save" text button clicked - this is pretty ancient code
        private void m_doSaveCommand()
        {
            // Saves command-level settings (admin flag, description, queue mode, device
            // registration and alias) without writing any step.
            int iCommandID = SelectedCommandID;
            string strProtocolID = ddProtocols.SelectedValue;
            GateCmd senderCommand = null;
            GateCmdReader cmds = new GateCmdReader();
            // Starts as true, so with no command selected the template branch is taken.
            bool bIsTemplateCmd = true;

            using (AutoTransaction t = new AutoTransaction())
            {
                if (iCommandID != 0)
                {
                    senderCommand = cmds.GetByCommandID(iCommandID);
                    bIsTemplateCmd = (senderCommand.GetType() == typeof(TemplateCmdExe));
                }

                if (bIsTemplateCmd)
                {
                    string strName = txtCommandName.Text.Trim();
        
                    senderCommand.WriteSpecial(AdminRadio.SelectedValue == "Yes");
                    senderCommand.WriteDescription(txtCommandDescription.Text);
            
                    // Devices are registered with the transports of the command's first stored
                    // step; "sms" is used only when the command has no steps.
                    string[] transports = new string[] { "sms" };
                    var templateCmds = new TemplateCmdReader();
                    foreach (TemplateCmdStepBag s in templateCmds.GetSteps(iCommandID))
                    {
                        transports = s.Transport;
                        // Only the first step is needed, so the loop stops after one item.
                        break;
                    }

                    var isQueueMode = QueueModeRadio.SelectedValue == "Yes";
                    // Queue mode is stored for the whole command by ID, separately from the
                    // per-step value that m_doSaveStep writes.
                    new TemplateCmdWriter().SetQueueExecutionMode(iCommandID, isQueueMode);

                    int importCommandID = 0;
                    GateCmd importCommand = null;
                    // An empty or non-numeric alias selection leaves importCommand null, and all
                    // alias handling below is skipped.
                    if (int.TryParse(BuiltInCommands.SelectedValue, out importCommandID))
                    {
                        importCommand = new GateCmdReader().GetByCommandID(importCommandID);
                    }
                    // Every device definition of the protocol is visited, so a cleared box
                    // unregisters the command just as a ticked one registers it.
                    foreach (ListItem item in DeviceTypesCheckBoxList.Items)
                    {
                        int id = int.Parse(item.Value);
                        DeviceDefinition def = (DeviceDefinition)BOItem.CreateBoItem("device_def", "dev_def_id", id);

                        if (item.Selected)
                        {
                            def.RegisterCustomCommand(senderCommand, transports);
                            if (importCommand != null)
                            {
                                // For a ticked device the alias to the built-in command is added
                                // when the alias box is checked and removed when it is not.
                                if (AliasCheckBox.Checked)
                                {
                                    def.RegisterCommand(importCommand, senderCommand.ID);
                                }
                                else
                                {
                                    def.UnregisterCommandAlias(importCommand);
                                }
                            }
                        }
                        else
                        {
                            def.UnregisterCustomCommand(senderCommand);
                            if (importCommand != null)
                            {
                                // For an unticked device the alias is removed only if this exact
                                // pair exists, e.g. built-in 7 aliased to this command 12 is
                                // stored as (7, 12); an alias from 7 to some other command
                                // survives.
                                bool exists = def.GetCommandAliases().Contains(new KeyValuePair<int, int>(importCommand.ID, senderCommand.ID));
                                if (exists) { def.UnregisterCommandAlias(importCommand); }
                            }
                        }
                    }
                }
                else
                {
                    // Other command types only get the admin flag and description; their steps,
                    // devices and aliases are not edited here.
                    senderCommand.WriteSpecial(AdminRadio.SelectedValue == "Yes");
                    senderCommand.WriteDescription(txtCommandDescription.Text);
                }
                // Everything above is written in one transaction, so an exception before this line
                // leaves none of the changes committed.
                t.Commit();
            }  // When exiting this part of code, the transaction is automatically closed and transaction Commit or Rollback ...

      
            ShowSuccess("Saved changes successfully!");
            HidePreview();
            
            // The list is rebound before SelectedCommandID is set, so the setter can find and
            // select the command in the fresh items.
            m_Bind_ddCommands(strProtocolID);
            SelectedCommandID = iCommandID;
            m_Bind_Form(iCommandID, strProtocolID);
            // Called after m_Bind_Form so the command-level controls end up visible and the step
            // editor hidden.
            m_tearDownEditControls();
            // Runs after the commit so cached commands are reloaded from the saved data.
            m_ResetCmdCache();
        }

        private void HidePreview()
        {
            PreviewPanel.Visible = false;
        }

        /// <summary>
        /// The text is assigned to the label as is, so callers must pass HTML they have already
        /// encoded; m_previewStep does that.
        /// </summary>
        private void ShowPreview(string strTemplateText)
        {
            PreviewPanel.Visible = true;
            lblTemplatePreview.Text = strTemplateText;
        }

        private void m_doSaveStep()
        {
            // Builds one step from the editor and writes it as an update, a new step or an insert,
            // then applies the command-level settings in the same transaction.
            int iCommandID = SelectedCommandID;
            string strProtocolID = ddProtocols.SelectedValue;
            GateCmd senderCommand = null;
            GateCmdReader cmds = new GateCmdReader();
            bool bIsTemplateCmd = true;

            using (AutoTransaction t = new AutoTransaction())
            {
                if (iCommandID != 0)
                {
                    senderCommand = cmds.GetByCommandID(iCommandID);
                    bIsTemplateCmd = (senderCommand.GetType() == typeof(TemplateCmdExe));
                }

                if (bIsTemplateCmd)
                {
                    string strName = txtCommandName.Text.Trim();
                    string strCmdDescription = txtCommandDescription.Text;
                    string strTemplate = txtCommandTemplate.Text;

                    // The two transports are kept in order and empty values are skipped, e.g.
                    // "gprs" with "No second attempt" gives ["gprs"], while "gprs" then "sms"
                    // gives ["gprs", "sms"].
                    var listTransport = new List<string>();  // string to be executed
                    if (TransportOneDropDown.SelectedValue != String.Empty)
                        listTransport.Add(TransportOneDropDown.SelectedValue);
                    if (TransportTwoDropDown.SelectedValue != String.Empty)
                        listTransport.Add(TransportTwoDropDown.SelectedValue);
           
                    var listAckTransport = new List<string>(); // where we wait for an ACK from
                    // Acknowledgement transports are collected by item Text, the same key that
                    // EditStep uses when re-selecting them.
                    foreach (ListItem item in TransportsCheckBoxList.Items)
                    {
                        if (item.Selected) { listAckTransport.Add(item.Text); }
                    }

                    // StepIdUnderEdit is -1 for a new or inserted step and the stored step ID for
                    // an edit. The timeout getters below throw InvalidOperationException on bad
                    // input, which abandons the transaction before anything is committed.
                    TemplateCmdStepBag newStep = (TemplateCmdStepBag)
                                    TemplateCmdStepBag.Create((int)ViewState["StepIdUnderEdit"], 0, strProtocolID)
                                        .CommandName(strName)
                                        .CmdDescription(strCmdDescription)
                                        .Template(strTemplate)
                                        .Transport(listTransport.ToArray())
                                        .StepDescription(DescriptionTextBox.Text)
                                        .AckRegex(RegExpCheckBox.Checked ? RegExpTextBox.Text : String.Empty)
                                        .AckTransport(listAckTransport.ToArray())
                                        .AckTimeout(GetAckTimeoutSec(), GetAckTimeoutAction(), GetAckTimeoutRetry())
                                        .QueueExecuteMode(GetQueueExecuteMode());

                    TemplateCmdWriter writer = new TemplateCmdWriter();
                    // Insert mode comes from the repeater's InsertStep command: the new step goes
                    // before the stored bag, and iCommandID is cleared so the command is read back
                    // below.
                    if (ViewState["InsertStep"] != null && (bool)ViewState["InsertStep"])
                    {
                        TemplateCmdStepBag before = (TemplateCmdStepBag)ViewState["InsertBefore"];
                        writer.InsertStepBefore(before, newStep);
                        iCommandID = 0;
                    }
                    else
                    {
                        // Writes the step; StepIdUnderEdit decides whether this is the edited step
                        // or a new one.
                        writer.UpdateTemplate(newStep);
                    }

                    // A new command (ID 0) or an inserted step has no loaded command object yet,
                    // so it is fetched by the CommandID that the writer left on newStep.
                    if (iCommandID == 0)
                    {
                        senderCommand = cmds.GetByCommandID(newStep.CommandID);
                    }
                    iCommandID = newStep.CommandID;
                    senderCommand.WriteSpecial(AdminRadio.SelectedValue == "Yes");
                    senderCommand.WriteDescription(txtCommandDescription.Text);

                    // Starts from the new step's transports but is replaced by the first stored
                    // step's, so device registration always follows the command's first step.
                    string[] transports = newStep.Transport;

                    var templateCmds = new TemplateCmdReader();
                    foreach (TemplateCmdStepBag s in templateCmds.GetSteps(iCommandID))
                    {
                        transports = s.Transport;
                        break;
                    }

                    // Same register/unregister pass as m_doSaveCommand, but aliases are not
                    // touched when a step is saved.
                    foreach (ListItem item in DeviceTypesCheckBoxList.Items)
                    {
                        int id = int.Parse(item.Value);
                        DeviceDefinition def = (DeviceDefinition)BOItem.CreateBoItem("device_def", "dev_def_id", id);

                        if (item.Selected)
                        {
                            def.RegisterCustomCommand(senderCommand, transports);
                        }
                        else
                        {
                            def.UnregisterCustomCommand(senderCommand);
                        }
                    }

                    // Applied to the whole command after the step is written, so the radio
                    // overrides the mode of every step, not only this one.
                    bool isQueueMode = QueueModeRadio.SelectedValue == "Yes";
                    new TemplateCmdWriter().SetQueueExecutionMode(iCommandID, isQueueMode);
                }
                else
                {
                    senderCommand.WriteSpecial(AdminRadio.SelectedValue == "Yes");
                    senderCommand.WriteDescription(txtCommandDescription.Text);
                }

                t.Commit();
            }

            ShowSuccess("Saved changes successfully!");

            HidePreview();

            m_Bind_ddCommands(strProtocolID);
            // Set after m_Bind_ddCommands so a newly created command is present in the list and
            // can be selected.
            SelectedCommandID = iCommandID;
            m_Bind_Form(iCommandID, strProtocolID);

            m_tearDownEditControls();
            m_ResetCmdCache();
        }

        protected void CopyCommandButton_Click(System.Object sender, System.EventArgs e)
        {
            // Only opens the copy prompt; nothing is written until DoCopyCommandButton_Click runs.
            CopyCommandPlaceHolder.Visible = true;
            // The proposed name is the current name plus "Copy", e.g. "Reboot" becomes
            // "RebootCopy".
            txtCopyCommandName.Text = txtCommandName.Text + "Copy";
            txtCopyCommandName.Focus();
        }

        protected void DoCopyCommandButton_Click(object sender, System.EventArgs e)
        {
            // Copies the selected command under a new name by rewriting each of its steps, then
            // copies the admin flag and device registrations.
            int iCommandID = SelectedCommandID;
            string strProtocolID = ddProtocols.SelectedValue;
            string strName = txtCopyCommandName.Text.Trim();
            GateCmdReader cmds = new GateCmdReader();
            GateCmd oldCmd = cmds.GetByCommandID(iCommandID);

            var templateCmds = new TemplateCmdReader();
            foreach (TemplateCmdStepBag s in templateCmds.GetSteps(iCommandID))
            {
                // Add new steps first
                TemplateCmdStepBag newStep = (TemplateCmdStepBag)
                    TemplateCmdStepBag.Create(-1, 0, strProtocolID)
                        .CommandName(strName)
                        .Template(s.Template)
                        .Transport(s.Transport)
                        .StepDescription(s.StepDescription)
                        .AckRegex(s.AckRegex)
                        .AckTransport(s.AckTransports)
                        .AckTimeout(s.AckTimeout, s.AckTimeoutAction, s.AckTimeoutRetry)
                        .QueueExecuteMode(s.QueueExecuteMode);

                // Each step is written with step ID -1 under the new name, copying template,
                // transports, acknowledgement settings and queue mode. iCommandID ends as the
                // CommandID of the last written step.
                TemplateCmdWriter writer = new TemplateCmdWriter();
                writer.UpdateTemplate(newStep);
                iCommandID = newStep.CommandID;
            }

            // newly added command, must find it
            GateCmd newCmd = cmds.GetByCommandID(iCommandID);

            // The admin flag comes from the source command, while the description comes from the
            // text box, which m_Bind_Form filled with the source's description.
            newCmd.WriteSpecial(oldCmd.Special);
            newCmd.WriteDescription(txtCommandDescription.Text);

            var definitionsReader = new DeviceDefinitionReader();
            // Every device definition of the protocol that supports the source command by name
            // gets the copy registered with the same transports.
            foreach (DeviceDefinition def in definitionsReader.LoadByProtocol(strProtocolID))
            {
                // SupportedCommands is copied into a list first, so registering inside the loop
                // cannot disturb the sequence being enumerated.
                List<DeviceDefinitionCommandProperty> customCommands = new List<DeviceDefinitionCommandProperty>(def.SupportedCommands);
                foreach (DeviceDefinitionCommandProperty com in customCommands)
                {
                    if (com.CommandName == oldCmd.Name)
                    {
                        def.RegisterCustomCommand(newCmd, com.Transports);
                    }
                }
            }

            m_Bind_ddCommands(strProtocolID);
            SelectedCommandID = iCommandID;
            // Running the command handler rebinds the form for the copy, which also hides the copy
            // prompt.
            ddCommands_SelectedIndexChanged(ddCommands, EventArgs.Empty);

            ShowSuccess("Saved changes successfully!");
            // Cleared after the steps and registrations are written so they are picked up on the
            // next read.
            m_ResetCmdCache();
        }

        protected void CancelCopyCommandButton_Click(System.Object sender, System.EventArgs e)
        {
            // Clears the proposed name and hides the prompt; nothing has been written at this
            // point.
            txtCopyCommandName.Text = "";
            CopyCommandPlaceHolder.Visible = false;
        }

        protected void AddStepButton_Click(System.Object sender, System.EventArgs e)
        {
            // Clears the template text left from a previous edit so the new step starts empty.
            txtCommandTemplate.Text = String.Empty;
            HidePreview();

            // -1 tells m_doSaveStep and m_ValidateTemplateCommand that no stored step is being
            // edited.
            ViewState["StepIdUnderEdit"] = -1;

            m_prepareEditControls();

            // Lists the acknowledgement transports the selected protocol supports, with none
            // ticked.
            TransportsCheckBoxList.DataSource = WelmeRel.Online.Net.Protocol.SupportedTransports(ddProtocols.SelectedValue);
            TransportsCheckBoxList.DataBind();

            // Null resets both groups to their defaults: timeout off, cancel action, retry 1 and
            // regex off.
            InitAckTimeoutControls(null);
            InitRegexpControls(null);
        }

        protected void CancelStepButton_Click(System.Object sender, System.EventArgs e)
        {
            txtCommandTemplate.Text = String.Empty;
            HidePreview();

            m_tearDownEditControls();
            int iCommandID = SelectedCommandID;
            // A new command that was never saved has nothing to show, so the protocol handler
            // re-runs to restore the command view.
            if (iCommandID == 0)
            {
                ddProtocols_SelectedIndexChanged(ddProtocols, null);
            }
        }

        protected void SaveStepButton_Click(object sender, System.EventArgs e)
        {
            // The step is only saved when both validators passed; a failing validator leaves the
            // editor open with its message.
            if (CustomValidatorCommandName.IsValid && CustomValidatorTemplateCommand.IsValid)
            {
                try
                {
                    m_doSaveStep();
                }
                catch (System.Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    ShowError(ex.Message);
                }
            }

        }

        protected void PreviewStepButton_Click(object sender, System.EventArgs e)
        {
            if (CustomValidatorCommandName.IsValid && CustomValidatorTemplateCommand.IsValid)
            {
                // Previews the text currently in the editor, which may differ from the stored
                // step.
                m_previewStep(txtCommandTemplate.Text);
            }

        }

        // Show messages

        protected void ShowError(string strError)
        {
            // The message is placed into a Label, which renders it without encoding.
            ErrorMessagePanel.Visible = true;
            ErrorMsgLabel.Text = strError;
        }

        protected void ShowSuccess(string strSuccess)
        {
            // Stays visible for the rest of the request alongside any error shown later.
            StatusMessagePanel.Visible = true;
            StatusMsgLabel.Text = strSuccess;
        }

        // Commands handling.
        protected void AliasCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking also lands here and leaves the list enabled; only m_Bind_BuiltInCommands
            // disables it.
            BuiltInCommands.Enabled = true;
        }

        // Template Commands Handling

        protected void RepeaterTags_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a step; header, footer and separator items are skipped.
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                TemplateCmdStepBagAdapter tags = (TemplateCmdStepBagAdapter)e.Item.DataItem;

                LinkButton InsertStepButton = (LinkButton)e.Item.FindControl("InsertStep");
                InsertStepButton.CommandName = "InsertStep";
                // Each row's buttons carry the step ID as text, which RepeaterTags_ItemCommand
                // parses back with Int32.Parse.
                InsertStepButton.CommandArgument = tags.StepID.ToString();

                ConfirmLinkButtonControl deleteLinkButton = (ConfirmLinkButtonControl)e.Item.FindControl("DeleteStep");
                deleteLinkButton.LinkButtonPreConfirmedText = "Delete";
                deleteLinkButton.LinkButtonConfirmedText = "YES";
                deleteLinkButton.LinkButtonCancelText = "NO";
                deleteLinkButton.LabelConfirmMessageText = "Are you sure?";
                // The confirmation message starts hidden, and the button shows its pre-confirm
                // state until the user clicks Delete.
                deleteLinkButton.LabelConfirmMessageStyleAttribute = "display:none";
                deleteLinkButton.LinkButtonConfirmedCommandArgument = tags.StepID.ToString();
                deleteLinkButton.LinkButtonConfirmedCommandName = "DeleteStep";

                deleteLinkButton.SetPreConfirmState(true, true);

                LinkButton editButton = ((LinkButton)e.Item.FindControl("EditStep"));
                editButton.CommandName = "EditStep";
                editButton.CommandArgument = tags.StepID.ToString();

                LinkButton previewButton = ((LinkButton)e.Item.FindControl("PreviewStep"));
                previewButton.CommandName = "PreviewStep";
                previewButton.CommandArgument = tags.StepID.ToString();

            }


        }

        protected void RepeaterTags_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            try
            {
                // Every command argument is a step ID set in RepeaterTags_ItemDataBound; a
                // non-numeric argument throws and is reported through the catch.
                int iStepID = Int32.Parse((string)e.CommandArgument);

                // Reset before the switch so the insert and edit cases always start from clean
                // ViewState.
                m_ResetStepViewState();

                switch (e.CommandName)
                {
                    case "DeleteStep":
                        TemplateCmdWriter templateWriter = new TemplateCmdWriter();
                        // The step is removed immediately without a transaction, then the form is
                        // rebound to show the remaining steps.
                        templateWriter.RemoveTemplateStep(iStepID);
                        UpdateForm();
                        m_tearDownEditControls();
                        break;


                    case "InsertStep":
                        // Stores the step to insert before; the bag is kept in ViewState until the
                        // save, so it must be serializable like anything else stored there.
                        ViewState["InsertStep"] = true;
                        ViewState["InsertBefore"] = new TemplateCmdReader().GetStepByID(iStepID);
                        // Reuses the new-step path, which also sets StepIdUnderEdit to -1 after
                        // the insert flag was set.
                        AddStepButton_Click(sender, EventArgs.Empty);
                        break;


                    case "EditStep":
                        // Opens the editor first, which clears the step description, before the
                        // stored values are loaded into it.
                        m_prepareEditControls();
                        var templateCmds = new TemplateCmdReader();
                        TemplateCmdStepBag step = templateCmds.GetStepByID(iStepID);

                        txtCommandTemplate.Text = step.Template;


                        var transports = step.Transport;
                        var protoTrans = WelmeRel.Online.Net.Protocol.SupportedTransports(step.Protocol);
                        string first, second;

                        // A step with no transports defaults to "sms", and a missing second one to
                        // empty, the "No second attempt" item, e.g. ["gprs", "sms"] gives gprs
                        // then sms.
                        first = transports.Length == 0 ? "sms" : transports[0];
                        second = transports.Length > 1 ? transports[1] : string.Empty;

                        m_SetTransportControls(first, second, protoTrans);

                        DescriptionTextBox.Text = step.StepDescription;

                        // The stored step ID makes the next save update this step instead of
                        // adding one.
                        ViewState["StepIdUnderEdit"] = iStepID;
                        ViewState["InsertStep"] = false;

                        TransportsCheckBoxList.DataSource = protoTrans;
                        TransportsCheckBoxList.DataBind();
                        foreach (ListItem item in TransportsCheckBoxList.Items)
                        {
                            // FindIf returns null when no acknowledgement transport matches the
                            // item text, leaving that box unticked.
                            string trans = step.AckTransports.FindIf(s => s == item.Text);
                            if (trans != null) { item.Selected = true; }
                        }

                        InitRegexpControls(step);
                        InitAckTimeoutControls(step);
                        break;

                    case "PreviewStep":
                        var templateCmdReader = new TemplateCmdReader();
                        TemplateCmdStepBag tmplStep = templateCmdReader.GetStepByID(iStepID);
                        // Previews the stored template of the row's step, not the editor text.
                        m_previewStep(tmplStep.Template);
                        break;

                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                ShowError(ex.Message);
            }
        }

        // Helper functions

        /*
         * Something of a defensive programming technique. Since instance variables are stored in ViewState per page,
         * then if you have gone along editing steps in a command, and then changed to a different protocol, you don't
         * want the same ViewState to remain. So whenever we switch to different commands and protocols, we need to reset it
         */
        private void m_ResetStepViewState()
        {
            // Removing the keys makes later reads see no insert flag, no stored bag and no step
            // under edit.
            ViewState.Remove("InsertStep");
            ViewState.Remove("InsertBefore");
            ViewState.Remove("StepIdUnderEdit");
        }

        private void m_prepareEditControls()
        {
            // Shows the editor and hides the command-level controls, so a command cannot be saved,
            // copied or deleted while a step is open.
            EditStepPanel.Visible = true;

            DescriptionTextBox.Text = String.Empty;

            foreach (Control control in commandControls)
            {
                control.Visible = false;
            }

            // The advanced panel reopens in whatever state was last chosen, kept in ViewState
            // across postbacks.
            if (AdvancedOptionsVisibility == true)
                ShowAdvancedButton_Click(this, EventArgs.Empty);
            else
                HideAdvancedButton_Click(this, EventArgs.Empty);
        }

        private void m_tearDownEditControls()
        {
            // Inverse of m_prepareEditControls: hides the editor and shows every command-level
            // control again.
            EditStepPanel.Visible = false;

            foreach (Control control in commandControls)
            {
                control.Visible = true;
            }

        }

        protected bool AdvancedOptionsVisibility
        {
            get
            {
                // Defaults to false, so the advanced options start collapsed.
                object mode = ViewState["AdvancedOptionsVisibility"];
                return mode != null ? (bool)mode : false;
            }
            set
            {
                ViewState["AdvancedOptionsVisibility"] = value;
            }
        }

        protected void ShowAdvancedButton_Click(Object sender, System.EventArgs e)
        {
            // The two buttons swap visibility, so only the one that changes the current state is
            // shown.
            AdvancedPanel.Visible = true;

            ShowAdvancedButton.Visible = false;
            HideAdvancedButton.Visible = true;
            AdvancedOptionsVisibility = true;
        }

        protected void HideAdvancedButton_Click(Object sender, System.EventArgs e)
        {
            AdvancedPanel.Visible = false;

            ShowAdvancedButton.Visible = true;
            HideAdvancedButton.Visible = false;
            AdvancedOptionsVisibility = false;
        }

        private void UpdateForm()
        {
            // Rebinds the form for the current selection, used after a step is deleted.
            int iCommandID = SelectedCommandID;
            string strProtocolID = ddProtocols.SelectedValue;

            m_Bind_Form(iCommandID, strProtocolID);
        }

        //Reading
        private void m_Bind_Form(int iCommandID, string strProtocolID)
        {
            // Starts as true, so a new command (ID 0) is treated as a template command when
            // enabling controls below.
            bool bIsTemplateCmd = true;

            var definitionReader = new DeviceDefinitionReader();
            // Materialised once because it serves both as the check box data source and as the
            // lookup table below.
            var protoDefinitions = new List<DeviceDefinition>(definitionReader.LoadByProtocol(strProtocolID));
            DeviceTypesCheckBoxList.DataSource = protoDefinitions;
            DeviceTypesCheckBoxList.DataValueField = "ID";
            DeviceTypesCheckBoxList.DataTextField = "DisplayName";
            DeviceTypesCheckBoxList.DataBind();

            // The repeater is emptied first, so a new or non-template command shows no steps.
            RepeaterTags.DataSource = null;
            RepeaterTags.DataBind();

            if (iCommandID != 0)
            {
                GateCmdReader cmds = new GateCmdReader();
                GateCmd cmd = cmds.GetByCommandID(iCommandID);

                txtCommandName.Text = cmd.Name;
                txtCommandDescription.Text = cmd.Description;
                // The radio takes "Yes" or "No", matching the value compared on save.
                AdminRadio.SelectedValue = cmd.Special ? "Yes" : "No";

                bIsTemplateCmd = cmd.GetType() == typeof(TemplateCmdExe);

                bool queueEnabled = false;
                if (bIsTemplateCmd)
                {
                    var steps = new TemplateCmdReader();
                    var bags = steps.GetSteps(iCommandID);
                    m_Bind_ddTemplateSteps(bags);
                    txtCommandTemplate.Text = String.Empty;

                    // Queue mode counts as on if any step is ForceSync (what TemplateCmdWriter.SetQueueExecutionMode stores for it).
                    queueEnabled = bags.Exists(step => step.QueueExecuteMode == Privitix.Message.QueueExecuteMode.ForceSync);
                    // Queue mode is offered only for template commands.
                    PanelQueueMode.Visible = true;
                }
                else
                {
                    txtCommandTemplate.Text = "Not a template command";
                    PanelQueueMode.Visible = false;
                }

                QueueModeRadio.SelectedValue = queueEnabled ? "Yes" : "No";

                // Check correct item for each device definition.
                foreach (ListItem item in DeviceTypesCheckBoxList.Items)
                {
                    // Find
                    int id = int.Parse(item.Value);

                    bool exists = false;
                    DeviceDefinition def = null;
                    // Finds the definition behind each check box by matching its ID against the
                    // list bound above.
                    foreach (DeviceDefinition d in protoDefinitions)
                    {
                        if (d.ID == id)
                        {
                            def = d;
                            break;
                        }
                    }

                    // Compare
                    foreach (DeviceDefinitionCommandProperty property in def.SupportedCommands)
                    {
                        // Support is matched by command name, not ID, so a definition counts when
                        // it lists a command with this name.
                        if (property.CommandName == cmd.Name)
                        {
                            exists = true;
                            break;
                        }
                    }

                    // Set
                    item.Selected = exists;
                    // Device boxes are shown for every command but can only be changed for
                    // template commands.
                    item.Enabled = bIsTemplateCmd;
                }

            }
            else
            {
                txtCommandName.Text = String.Empty;
                txtCommandDescription.Text = String.Empty;
                txtCommandTemplate.Text = String.Empty;

                AdminRadio.SelectedValue = "No";
                QueueModeRadio.SelectedValue = "No";
                // A new command has no stored step yet, so -1 marks the next step as new.
                ViewState["StepIdUnderEdit"] = -1;
            }

            if (bIsTemplateCmd)
            {
                // The editor's transports default to "sms" with no second attempt.
                m_SetTransportControls("sms", String.Empty, WelmeRel.Online.Net.Protocol.SupportedTransports(strProtocolID));
            }

            SaveCommandButton.Enabled = true;
            // Delete and copy need a saved template command; the name can only be typed for a new
            // command.
            DeleteCommandButton.Enabled = bIsTemplateCmd && iCommandID != 0;
            AddStepButton.Enabled = bIsTemplateCmd;

            RepeaterTags.Visible = bIsTemplateCmd;
            AliasPanel.Visible = bIsTemplateCmd;
            TemplatePanel.Visible = bIsTemplateCmd;
            txtCommandName.Enabled = iCommandID == 0;
            CopyCommandButton.Enabled = bIsTemplateCmd && iCommandID != 0;
            CopyCommandPlaceHolder.Visible = false;
        }

        private void m_SetTransportControls(string strTransOne, string strTransTwo, string[] arrProtoTrans)
        {
            TransportOneDropDown.DataSource = arrProtoTrans;
            TransportOneDropDown.DataBind();

            TransportTwoDropDown.DataSource = arrProtoTrans;
            TransportTwoDropDown.DataBind();
            // Added after DataBind, since binding replaces the items; its empty value is what
            // m_doSaveStep skips.
            TransportTwoDropDown.Items.Add(new ListItem("No second attempt", String.Empty));

            // Setting a value absent from a non-empty list throws, and the empty catch keeps the
            // default selection, e.g. a protocol without "sms" keeps its first transport.
            try { TransportOneDropDown.SelectedValue = strTransOne; }
            catch (System.Exception) { }
            try { TransportTwoDropDown.SelectedValue = strTransTwo; }
            catch (System.Exception) { }

        }

        private void m_Bind_ddCommands(string strProtocolID)
        {
            GateCmdReader cr = new GateCmdReader();
            List<GateCmd> cmdList = new List<GateCmd>(cr.GetByProtocol(strProtocolID, true));
            // Sorted by a culture-sensitive comparison of names, so the list order is alphabetical
            // in the server's culture.
            cmdList.Sort(delegate(GateCmd a, GateCmd b) { return String.Compare(a.Name, b.Name); });
            ddCommands.DataSource = cmdList;
            ddCommands.DataValueField = "ID";
            ddCommands.DataTextField = "Name";
            ddCommands.DataBind();
        }

        private void m_Bind_BuiltInCommands(IEnumerable<GateCmd> commands, string strProtocolID)
        {
            // Fill correct drop down list based on protocol. Use all commands including classic.... 
            BuiltInCommands.DataSource = filter_template_commands(commands);
            BuiltInCommands.DataValueField = "ID";
            BuiltInCommands.DataTextField = "Name";
            BuiltInCommands.DataBind();

            // Check correct item for each device definition.
            int currentCommand = SelectedCommandID;

            // Starts with the alias off and the list disabled; both are turned on only if a
            // definition has an alias pointing at the current command.
            AliasCheckBox.Checked = false;
            BuiltInCommands.Enabled = false;
            var definitionsReader = new DeviceDefinitionReader();
            List<DeviceDefinition> definitions = new List<DeviceDefinition>(definitionsReader.LoadByProtocol(strProtocolID));
            foreach (DeviceDefinition def in definitions)
            {
                IDictionary<int, int> aliases = def.GetCommandAliases();
                // Each alias maps a built-in command ID (Key) to a custom command ID (Value), as
                // written by RegisterCommand and checked in m_doSaveCommand.
                foreach (KeyValuePair<int, int> pair in aliases)
                {
                    if (pair.Value == currentCommand)
                    {
                        BuiltInCommands.SelectedValue = pair.Key.ToString();
                        BuiltInCommands.Enabled = true;
                        AliasCheckBox.Checked = true;
                        // Leaves only the inner loop; later definitions are still scanned, and a
                        // later match overrides the selected built-in.
                        break;
                    }
                }
            }
        }

        private void m_Bind_ddProtocols()
        {
            ProtocolReader pr = new ProtocolReader();
            // Protocols appear in the order the reader returns them; the first becomes the initial
            // selection.
            ddProtocols.DataSource = pr.GetAll();
            ddProtocols.DataValueField = "ID";
            ddProtocols.DataTextField = "Name";
            ddProtocols.DataBind();
        }

        private IEnumerable<TemplateCmdStepBagAdapter> AdaptToViewModel(IEnumerable<TemplateCmdStepBag> steps)
        {
            // Numbers steps from 1 in the order given, e.g. three steps get 1, 2 and 3. The
            // sequence is lazy and is enumerated by the repeater's DataBind.
            int count = 1;
            foreach (var bag in steps)
            {
                yield return new TemplateCmdStepBagAdapter(bag, count);
                ++count;
            }
        }

        private IEnumerable<GateCmd> filter_template_commands(IEnumerable<GateCmd> cmds)
        {
            // Keeps only commands whose name starts with an underscore; all others are dropped.
            foreach (GateCmd cmd in cmds)
            {
                // Filter out template commands - not allowed to use as custom command
                if (cmd.Name.StartsWith("_"))
                {
                    yield return cmd;
                }
            }
        }

        private void m_Bind_ddTemplateSteps(IEnumerable<TemplateCmdStepBag> steps)
        {
            RepeaterTags.DataSource = AdaptToViewModel(steps);
            RepeaterTags.DataBind();
        }

        private void m_ResetCmdCache()
        {
            GateCmdReader cmds = new GateCmdReader();
            // A cache command with the Clear action, run by the hosting page.
            Privitix.Nmea.Command.Cache cache = new Privitix.Nmea.Command.Cache(cmds,
                                                                              Privitix.Nmea.Command.ICacheAction.Clear,
                                                                              null);
            // The page must be a SiteAdminPage; a cast failure or any failure while clearing is
            // logged as a warning and swallowed, so the save that came before still reports
            // success.
            try
            {
                ((SiteAdminPage)Page).ExecuteCmd(cache);
            }
            catch (System.Exception ex)
            {
                m_nlog.Warn(ex.GetType().ToString(), ex);
            }
        }

        protected void m_ValidateTemplateCommand(object sender, ServerValidateEventArgs e)
        {
            string cmdtext = this.txtCommandTemplate.Text.Trim();
            // An empty template is acceptable only when the command has no steps yet or the step
            // being edited is the command's first step.
            if (cmdtext.Length == 0)
            {
                // Not an error if no commands exist
                TemplateCmdReader reader = new TemplateCmdReader();

                int iCommandID = SelectedCommandID;
                IList<TemplateCmdStepBag> steps = new List<TemplateCmdStepBag>(reader.GetSteps(iCommandID));

                // No steps is OK. Its a new command...
                if ((steps.Count != 0) && ((int)ViewState["StepIdUnderEdit"] != steps[0].StepID))
                {
                    e.IsValid = false;
                    CustomValidatorTemplateCommand.Text = "Please enter a template command.";
                }
            }

        }
        protected void m_ValidateCommandName(object sender, ServerValidateEventArgs e)
        {
            string cmdname = txtCommandName.Text.Trim();
            // Whitespace-only names count as empty because of the Trim.
            if (cmdname.Length == 0)
            {
                e.IsValid = false;
                CustomValidatorCommandName.Text = "Please enter a name.";
            }
        }

        protected void m_ValidateCommandDescription(object source, ServerValidateEventArgs e)
        {
            const int MaxCmdDescription = 250;
            string cmdDescription = txtCommandDescription.Text;
            // The limit is inclusive: a 250-character description passes and 251 fails.
            if (cmdDescription.Length > MaxCmdDescription)
            {
                e.IsValid = false;
                CustomValidatorCommandDescription.Text = "Please give a description less than " + MaxCmdDescription + " characters long.";
            }
        }

        protected void RegExpCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The regex text box is editable only while the check box is ticked.
            RegExpTextBox.Enabled = RegExpCheckBox.Checked;
        }

        protected void InitRegexpControls(TemplateCmdStepBag bag)
        {
            // Null is a new step: regex off and empty.
            if (bag == null)
            {
                RegExpCheckBox.Checked = RegExpTextBox.Enabled = false;
                RegExpTextBox.Text = String.Empty;
            }
            else
            {
                // A stored regex switches the check box and text box on together; null or empty
                // leaves both off.
                RegExpCheckBox.Checked = RegExpTextBox.Enabled = !String.IsNullOrEmpty(bag.AckRegex);
                RegExpTextBox.Text = bag.AckRegex ?? String.Empty;
            }
        }

        protected void AckTimeoutCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Checking starts the timeout at 1 minute and unchecking resets it to 0, so the value
            // never starts below the minimum.
            if (AckTimeoutCheckbox.Checked)
            {
                AckTimeoutTextBox.Text = "1";
            }
            else
            {
                AckTimeoutTextBox.Text = "0";
            }
            RefreshAckTimeoutControlsEditability();
        }

        protected void AckTimeoutRBRetryStep_CheckedChanged(object sender, EventArgs e)
        {
            RefreshAckTimeoutControlsEditability();
        }

        protected int GetAckTimeoutSec()
        {
            // Without the check box the timeout is 0 seconds whatever the text box holds; with it,
            // 5 minutes becomes 300 seconds. Non-numeric text makes Convert.ToInt32 throw, and the
            // caller's catch shows that message.
            int minutes = 0;
            if (AckTimeoutCheckbox.Checked)
            {
                minutes = Convert.ToInt32(AckTimeoutTextBox.Text);
                if (!(minutes > 0))
                    throw new InvalidOperationException("The device response timeout must be greater than 0.");
            }

            TimeSpan span = new TimeSpan(0, minutes, 0);
            return (int)span.TotalSeconds;
        }

        protected AckTimeoutAction GetAckTimeoutAction()
        {
            // Checked in the order cancel, skip, retry; the first checked one wins, and none
            // checked throws.
            if (AckTimeoutRBCancelCmd.Checked)
                return AckTimeoutAction.CancelCmd;
            if (AckTimeoutRBSkipStep.Checked)
                return AckTimeoutAction.SkipStep;
            if (AckTimeoutRBRetryStep.Checked)
                return AckTimeoutAction.RetryStep;

            throw new InvalidOperationException("Response timeout action is not selected.");
        }

        protected int GetAckTimeoutRetry()
        {
            // Parsed even when the timeout is off; the default "1" set by InitAckTimeoutControls
            // keeps that case valid.
            int retries = Convert.ToInt32(AckTimeoutRetryTextBox.Text);
            if (retries < 1)
                throw new InvalidOperationException("Retry value must be greater than 0");

            return retries;
        }

        protected Privitix.Message.QueueExecuteMode GetQueueExecuteMode()
        {
            // "Yes" maps to ForceSync. Any other value, including no selection, maps to
            // DoNotCare.
            return QueueModeRadio.SelectedValue == "Yes"
                ? Privitix.Message.QueueExecuteMode.ForceSync
                : Privitix.Message.QueueExecuteMode.DoNotCare;
        }

        protected void InitAckTimeoutControls(TemplateCmdStepBag stepBag)
        {
            if (stepBag != null)
            {
                // Seconds are shown as whole minutes, truncating: 90 seconds becomes 1 minute and
                // 30 seconds becomes 0, which shows the timeout as off.
                TimeSpan span = new TimeSpan(0, 0, stepBag.AckTimeout);
                int minutes = (int)span.TotalMinutes;

                AckTimeoutCheckbox.Checked = minutes > 0;
                AckTimeoutTextBox.Text = minutes.ToString(CultureInfo.InvariantCulture);
                AckTimeoutRBCancelCmd.Checked = stepBag.AckTimeoutAction == AckTimeoutAction.CancelCmd;
                AckTimeoutRBSkipStep.Checked = stepBag.AckTimeoutAction == AckTimeoutAction.SkipStep;
                AckTimeoutRBRetryStep.Checked = stepBag.AckTimeoutAction == AckTimeoutAction.RetryStep;
                AckTimeoutRetryTextBox.Text = stepBag.AckTimeoutRetry.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // A new step starts with no timeout, the cancel action selected and one retry.
                AckTimeoutCheckbox.Checked = false;
                AckTimeoutRBCancelCmd.Checked = true;
                AckTimeoutRBSkipStep.Checked = false;
                AckTimeoutRBRetryStep.Checked = false;
                AckTimeoutTextBox.Text = "0";
                AckTimeoutRetryTextBox.Text = "1";
            }

            RefreshAckTimeoutControlsEditability();
        }

        protected void RefreshAckTimeoutControlsEditability()
        {
            // The retry count is editable only when a timeout is set and the retry action is
            // chosen; without a timeout the whole timeout panel is disabled.
            if (AckTimeoutCheckbox.Checked)
            {
                AckTimeoutTextBox.Enabled = true;
                AckTimeoutPanel.Enabled = true;
                AckTimeoutRetryTextBox.Enabled = AckTimeoutRBRetryStep.Checked;
            }
            else
            {
                AckTimeoutTextBox.Enabled = false;
                AckTimeoutPanel.Enabled = false;
            }
        }
    }
}
