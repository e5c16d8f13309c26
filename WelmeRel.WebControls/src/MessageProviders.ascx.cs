/*
 * Lists the providers in a grid sorted by name and lets the user start, stop, edit or delete each
 * one, or create a new one by picking a type from a dropdown. Every server request goes through
 * ExecuteCmd, which opens a connection for that one command, sends it, disconnects and returns the
 * reply. The edit panel is shared by create and edit. The hidden fields ActiveMessageProviderID
 * and ActiveMessageProviderTypeID carry which provider and type the form belongs to across
 * postbacks, with the ID set to -1 for a new entry. The panel is shown or hidden by writing its
 * style attribute, and the custom validators must run before m_UpdateMessageProvider checks their
 * IsValid flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Configuration;
using Privitix.Directory;
using Privitix.Web.UI;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;

namespace WelmeRel.WebControls
{
    public partial class MessageProviders : UserControlBase, ILayoutContent
    {
        /// <summary>
        /// One logger shared by all instances. Each catch block logs the exception type name
        /// together with the exception, then shows the message in LabelError.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only defers to the base class; the grid and dropdown are bound in OnLoaded instead.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
        }

        /// <summary>
        /// Binds only on the first request. m_BindProviderTypes appends items without clearing the
        /// list, so binding again on a postback would add a second placeholder and a second copy of
        /// every type. The validator messages are set outside the try block, so they are assigned
        /// even when binding throws.
        /// </summary>
        public void OnLoaded(bool bIsPostBack)
        {
            try
            {
                if (false == bIsPostBack)
                {
                    m_BindProviders();
                    m_BindProviderTypes();
                }
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                this.LabelError.Text = exp.Message;
            }

            RequiredFieldValidatorProviderName.ErrorMessage = "Provider name is required.";
            RegularExpressionValidatorUsername.ErrorMessage = "Invalid username.";
            RegularExpressionValidatorProviderRouteLabel.ErrorMessage = "Invalid RouteLabel name. Please do not begin the label using special characters (e.g. '_').";
            CompareValidatorPassword.ErrorMessage = "Passwords do not match.";
            CustomValidatorCallInterval.ErrorMessage = "Invalid call interval value.";
            CustomValidatorCustomLong.ErrorMessage = "Invalid CustomLong value.";
            CustomValidatorCallTimeout.ErrorMessage = "Invalid call timeout. Please enter a timeout in seconds that the provider should use when polling data from external service.";
        }

        /// <summary>
        /// Fetches every provider with SelectProvidersCmdBuilder and copies the returned rows into
        /// a list so they can be sorted before binding to GridViewProviders.
        /// </summary>
        private void m_BindProviders()
        {
            // Clears any earlier error, so a message from a failed action does not linger after a
            // successful rebind.
            this.LabelError.Text = string.Empty;
            SelectProvidersCmdBuilder cmd = new SelectProvidersCmdBuilder();
            GenericCmd resultCmd = ExecuteCmd(cmd);
            TableCmdBuilder tableCmd = new TableCmdBuilder(resultCmd);
            List<FRROW> sortedRows = new List<FRROW>();
            foreach (FRROW row in tableCmd.GetRows())
                sortedRows.Add(row);

            // Sorts by the Name field using string.CompareTo. A null row or a missing Name counts
            // as the empty string, so such rows sort first. For example, names "Beta", missing and
            // "Alpha" end up in the order missing, "Alpha", "Beta".
            sortedRows.Sort(delegate(FRROW row1, FRROW row2)
            {
                string act1 = (row1 != null && row1.GetField("Name") != null) ? row1.GetField("Name") : "";
                string act2 = (row2 != null && row2.GetField("Name") != null) ? row2.GetField("Name") : "";
                return act1.CompareTo(act2);
            });

            this.GridViewProviders.DataSource = sortedRows;
            this.GridViewProviders.DataBind();
        }

        /// <summary>
        /// Fills the new-provider dropdown. It starts with a placeholder whose value is -1, then
        /// adds one item per type of kind MessageProvider. Each item's text is the last
        /// dot-separated part of BoType and its value is TypeId.
        /// </summary>
        private void m_BindProviderTypes()
        {
            this.LabelError.Text = string.Empty;
            this.DropDownListNewMessageProvider.Items.Add(new ListItem("--- Add New Provider ---", "-1"));
            GetProviderTypesCmdBuilder cmd = new GetProviderTypesCmdBuilder(ProviderKind.MessageProvider);
            GenericCmd resultCmd = ExecuteCmd(cmd);
            TableCmdBuilder tableCmd = new TableCmdBuilder(resultCmd);
            foreach (FRROW row in tableCmd.GetRows())
            {
                // For example, a BoType of "A.B.Smtp" shows as "Smtp", and TypeId becomes the item
                // value that later goes into ActiveMessageProviderTypeID.
                this.DropDownListNewMessageProvider.Items.Add(new ListItem(m_ParseBOType(row.GetField("BoType")), row.GetField("TypeId")));
            }
        }

        /// <summary>
        /// CommandArgument holds the ProviderID string set in GridViewProviders_RowDataBound. If
        /// int.Parse fails, the exception is caught below and shown in LabelError. Start, Stop and
        /// Delete rebind the grid so the button states follow the new IsStarted value. EditProvider
        /// loads the provider's bag into the form and opens the panel without rebinding.
        /// </summary>
        protected void GridViewProviders_RowCommand(Object sender, GridViewCommandEventArgs e)
        {
            try
            {
                string providerId = null;
                switch (e.CommandName)
                {
                    case "Stop":
                        providerId = e.CommandArgument as string;
                        StopProviderCmdBuilder stopCmd = new StopProviderCmdBuilder(int.Parse(providerId));
                        ExecuteCmd(stopCmd);
                        m_BindProviders();
                        break;

                    case "Start":
                        providerId = e.CommandArgument as string;
                        StartProviderCmdBuilder startCmd = new StartProviderCmdBuilder(int.Parse(providerId));
                        ExecuteCmd(startCmd);
                        m_BindProviders();
                        break;

                    case "EditProvider":
                        providerId = e.CommandArgument as string;
                        ProviderBagReader providerReader = new ProviderBagReader();
                        // The bag is read directly through ProviderBagReader by instance ID, not
                        // through ExecuteCmd.
                        ProviderBag providerBag = providerReader.GetByInstanceID(int.Parse(providerId));
                        m_BagToEditForm(providerBag);
                        LabelEditMessageProviderHeader.Text = "Edit Message Provider";
                        DivEditMessageProvider.Attributes["style"] = "display:block";
                        break;

                    case "DeleteProvider":
                        providerId = e.CommandArgument as string;
                        DeleteProviderCmdBuilder deleteCmd = new DeleteProviderCmdBuilder(int.Parse(providerId));
                        ExecuteCmd(deleteCmd);
                        m_BindProviders();
                        break;
                }

                // Runs after every command, including names that match no case, and deselects the
                // new-provider dropdown.
                DropDownListNewMessageProvider.SelectedIndex = -1;
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                this.LabelError.Text = exp.Message;
            }
        }

        /// <summary>
        /// Acts on data rows only, so header and footer rows are skipped. It wires each row's
        /// buttons to that row's ProviderID. For a started provider, Stop is enabled and Start and
        /// Edit are disabled. For a stopped provider, Stop is disabled and Start and Edit are
        /// enabled.
        /// </summary>
        protected void GridViewProviders_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
           if (e.Row.RowType == DataControlRowType.DataRow)
           {
               FRROW dataRow = (FRROW)e.Row.DataItem;

               ConfirmLinkButtonControl confirmDelButton = (ConfirmLinkButtonControl)e.Row.FindControl("DeleteProvider");
               confirmDelButton.LinkButtonPreConfirmedText = "Delete";
               confirmDelButton.LinkButtonConfirmedText = "YES";
               confirmDelButton.LinkButtonCancelText = "NO";
               confirmDelButton.LabelConfirmMessageText = "Are you sure?";
               confirmDelButton.LabelConfirmMessageStyleAttribute = "display:none";
               // The confirmed link carries the "DeleteProvider" command and the ProviderID. Its
               // click therefore reaches GridViewProviders_RowCommand like the other row buttons.
               confirmDelButton.LinkButtonConfirmedCommandArgument = dataRow.GetField("ProviderID");
               confirmDelButton.LinkButtonConfirmedCommandName = "DeleteProvider";

               // IsStarted comes back as a field string and is converted with Parser.ParseNmeaBool
               // before choosing which buttons to enable.
               bool isStarted = Parser.ParseNmeaBool(dataRow.GetField("IsStarted"));
               if (true == isStarted)
               {
                   // handle Stop process link button
                   LinkButton stopProviderLink = (LinkButton)e.Row.FindControl("StopProvider");
                   stopProviderLink.CommandArgument = dataRow.GetField("ProviderID");
                   stopProviderLink.Enabled = true;

                   // handle Start process link button
                   LinkButton startProviderLink = (LinkButton)e.Row.FindControl("StartProvider");
                   startProviderLink.CommandArgument = dataRow.GetField("ProviderID");
                   startProviderLink.Enabled = false;

                   //handle Edit process link button
                   LinkButton editProviderLink = (LinkButton)e.Row.FindControl("EditProvider");
                   editProviderLink.CommandArgument = dataRow.GetField("ProviderID");
                   editProviderLink.Enabled = false;

                   // SetPreConfirmState receives false as its second argument for a started
                   // provider and true for a stopped one.
                   confirmDelButton.SetPreConfirmState(true, false);
               }
               else
               {
                   // handle Stop process link button
                   LinkButton stopProviderLink = (LinkButton)e.Row.FindControl("StopProvider");
                   // No CommandArgument is set here because the Stop link is disabled for a
                   // stopped provider.
                   stopProviderLink.Enabled = false;

                   // handle Start process link button
                   LinkButton startProviderLink = (LinkButton)e.Row.FindControl("StartProvider");
                   startProviderLink.CommandArgument = dataRow.GetField("ProviderID");
                   startProviderLink.Enabled = true;

                   //handle Edit process link button
                   LinkButton editProviderLink = (LinkButton)e.Row.FindControl("EditProvider");
                   editProviderLink.CommandArgument = dataRow.GetField("ProviderID");
                   editProviderLink.Enabled = true;

                   confirmDelButton.SetPreConfirmState(true, true);
               }
           }
        }

        /// <summary>
        /// Opens the panel in create mode. The form is cleared first, and the ID is set to "-1" so
        /// that m_EditFormToBag builds a bag with ID -1. The selected value becomes the type ID,
        /// and the item's display text fills the read-only type box.
        /// </summary>
        protected void DropDownListNewMessageProvider_OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (DropDownListNewMessageProvider.SelectedIndex != -1)
            {
                m_ClearEditForm();
                // The selected value is the TypeId string added in m_BindProviderTypes; the
                // placeholder's value is "-1".
                int providerTypeId = int.Parse(DropDownListNewMessageProvider.SelectedValue);
                ActiveMessageProviderID.Value = "-1";
                ActiveMessageProviderTypeID.Value = providerTypeId.ToString();
                this.TextBoxBOType.Text = DropDownListNewMessageProvider.SelectedItem.Text;
                LabelEditMessageProviderHeader.Text = "New Message Provider";
                DivEditMessageProvider.Attributes["style"] = "display:block";
            }
        }

        /// <summary>
        /// Clears the form, including both hidden IDs, deselects the dropdown and hides the panel.
        /// No server request is made.
        /// </summary>
        protected void m_CancelEditMessageProvider(Object sender, EventArgs e)
        {
            m_ClearEditForm();
            DropDownListNewMessageProvider.SelectedIndex = -1;
            LabelEditMessageProviderHeader.Text = "";
            DivEditMessageProvider.Attributes["style"] = "display:none";
        }

        /// <summary>
        /// Saves both new and edited providers with the same UpdateProviderCmdBuilder, told apart
        /// only by the ID inside the bag. The save proceeds only when the three custom validators
        /// passed.
        /// </summary>
        protected void m_UpdateMessageProvider(Object sender, EventArgs e)
        {
            try
            {
                if (CustomValidatorCallInterval.IsValid &&
                    CustomValidatorCallTimeout.IsValid &&
                    CustomValidatorCustomLong.IsValid)
                {
                    ProviderBag providerBag = m_EditFormToBag();
                    // A null bag means m_EditFormToBag has already written its error text to
                    // LabelError. The panel's style is left unchanged in that case.
                    if (providerBag != null)
                    {
                        UpdateProviderCmdBuilder cmd = new UpdateProviderCmdBuilder(providerBag);
                        ExecuteCmd(cmd);
                        m_BindProviders();
                        DropDownListNewMessageProvider.SelectedIndex = -1;
                        LabelEditMessageProviderHeader.Text = "";
                        DivEditMessageProvider.Attributes["style"] = "display:none";
                    }
                }
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                this.LabelError.Text = exp.Message;
            }
        }

        /// <summary>
        /// Resets the hidden IDs, every text box and the default checkbox. Both create and edit
        /// call it first, so no values carry over from an earlier provider.
        /// </summary>
        private void m_ClearEditForm()
        {
            ActiveMessageProviderID.Value = "";
            ActiveMessageProviderTypeID.Value = "";
            TextBoxProviderName.Text = "";
            TextBoxBOType.Text = "";
            TextBoxProviderUrl.Text = "";
            TextBoxProviderUsername.Text = "";
            TextBoxProviderPassword.Text = "";
            TextBoxProviderCallInterval.Text = "";
            TextBoxProviderCustomLong.Text = "";
            TextBoxProviderCustomString.Text = "";
            TextBoxProviderCallTimeout.Text = "";
            TextBoxProviderRouteLabel.Text = "";
            CheckBoxProviderDefaultProvider.Checked = false;

        }

        /// <summary>
        /// Clears the form, then fills it from the bag, so a null bag leaves an empty form. The
        /// type box shows the shortened BoType through m_ParseBOType, and the numeric fields are
        /// written with ToString.
        /// </summary>
        private void m_BagToEditForm(ProviderBag providerBag)
        {
            m_ClearEditForm();
            if (providerBag != null)
            {
                ActiveMessageProviderID.Value = providerBag.ID.ToString(); ;
                ActiveMessageProviderTypeID.Value = providerBag.TypeID.ToString();
                TextBoxProviderName.Text = providerBag.Name;
                TextBoxBOType.Text = m_ParseBOType(providerBag.BoType);
                TextBoxProviderUrl.Text = providerBag.Url;
                TextBoxProviderUsername.Text = providerBag.Username;
                // The stored password is written to the value attribute of both the password box
                // and the confirmation box, rather than through Text.
                TextBoxProviderPassword.Attributes["value"] = providerBag.Password;
                TextBoxProviderPasswordCompare.Attributes["value"] = providerBag.Password;
                TextBoxProviderCallInterval.Text = providerBag.CallInterval.ToString();
                TextBoxProviderCustomLong.Text = providerBag.CustomLong.ToString();
                TextBoxProviderCustomString.Text = providerBag.CustomString;
                TextBoxProviderCallTimeout.Text = providerBag.Timeout.ToString();
                TextBoxProviderRouteLabel.Text = providerBag.RouteLabel;
                CheckBoxProviderDefaultProvider.Checked = providerBag.DefaultProvider;
            }
        }

        /// <summary>
        /// Builds a ProviderBag from the form. It returns null and writes LabelError if any check
        /// fails. Messages are appended, so a single save reports every problem. An empty numeric
        /// box is accepted and keeps its default of 0. The instance GUID, remote flag,
        /// DateTime.MinValue and the last false argument are fixed values, not read from the form.
        /// </summary>
        private ProviderBag m_EditFormToBag()
        {
            ProviderBag providerBag = null;
            int id = -1;
            string instanceGUID = "";
            int typeId = -1;
            string name = "";
            string url = "";
            string username = "";
            string password = "";
            int callIntervalVal = 0;
            long customLongVal = 0;
            string customStringVal = "";
            int callTimeoutVal = 0;
            string routeLabel = "";
            bool bIsDefaultProvider = false;
            bool bIsRemote = false;
            string errorMsg = "";

            // Both hidden IDs must parse as integers. After m_CancelEditMessageProvider they are
            // empty strings, which fail here.
            if (!int.TryParse(ActiveMessageProviderID.Value, out id))
            {
                errorMsg += "Invalid provider ID. ";
            }

            if (!int.TryParse(ActiveMessageProviderTypeID.Value, out typeId))
            {
                errorMsg += "Invalid provider type ID. ";
            }

            name = TextBoxProviderName.Text;
            url = TextBoxProviderUrl.Text;
            username = TextBoxProviderUsername.Text;
            password = TextBoxProviderPassword.Text;

            // For example, if CallInterval is "abc" and CallTimeout is empty, only the
            // CallInterval message is added and the timeout stays 0.
            if (!string.IsNullOrEmpty(TextBoxProviderCallInterval.Text) &&
                !int.TryParse(TextBoxProviderCallInterval.Text, out callIntervalVal))
            {
                errorMsg += "Invalid CallInterval. Please enter a number (seconds). ";
            }

            if (!string.IsNullOrEmpty(TextBoxProviderCustomLong.Text) &&
                !long.TryParse(TextBoxProviderCustomLong.Text, out customLongVal))
            {
                // The numeric range in this message is long.MaxValue, which matches the
                // long.TryParse check.
                errorMsg += "Invalid CustomLong. Please enter a valid number (value must be within +/- 9223372036854775807). ";
            }

            if (!string.IsNullOrEmpty(TextBoxProviderCallTimeout.Text) &&
                !int.TryParse(TextBoxProviderCallTimeout.Text, out callTimeoutVal))
            {
                errorMsg += "Invalid CallTimeout. Please enter a timeout in seconds the provider should use when polling data from external service. ";
            }

            customStringVal = TextBoxProviderCustomString.Text;

            routeLabel = TextBoxProviderRouteLabel.Text;

            bIsDefaultProvider = CheckBoxProviderDefaultProvider.Checked;

            if (errorMsg == "")
            {
                providerBag = new ProviderBag(id, instanceGUID, name, bIsRemote, typeId, DateTime.MinValue, url, username, password, callIntervalVal,
                    customLongVal, customStringVal, callTimeoutVal, routeLabel, bIsDefaultProvider, false);
            }
            else
            {
                this.LabelError.Text = errorMsg;
            }

            return providerBag;
        }

        /// <summary>
        /// Reads the ServiceAddress and NmeaPort app settings. It falls back to localhost when the
        /// address is missing, and to 30175 when the port is missing or not an integer. It connects
        /// with User.SYSTEM_USERNAME and User.SYSTEM_PWD, sends the command, disconnects and
        /// returns the server's reply.
        /// </summary>
        protected Privitix.Nmea.Command.GenericCmd ExecuteCmd(FRCMD cmd)
        {
            string domain = ConfigurationManager.AppSettings["ServiceAddress"];
            int port = 0;

            if (domain == null)
                domain = "localhost";

            if (!int.TryParse(ConfigurationManager.AppSettings["NmeaPort"], out port))
                port = 30175;

            bool conn = false;
            WelmeRelClientCmd client = new WelmeRelClientCmd(domain, port);

            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            conn = true;

            Privitix.Nmea.Command.GenericCmd resCmd = client.CmdToServer(cmd);

            if (conn == true)
            {
                client.Disconnect();
            }

            return resCmd;
        }

        #region PARSE UTILITIES

        /// <summary>
        /// Returns the text after the last '.'. A string without dots is returned whole, and null
        /// gives an empty string. For example, "a.b.C" gives "C", "Plain" gives "Plain" and "x."
        /// gives "".
        /// </summary>
        protected string m_ParseBOType(string strBOType)
        {
            string boName = "";
            if (strBOType != null)
            {
                string[] Words = strBOType.Split('.');
                if (Words.Length > 0)
                {
                    boName = Words[Words.Length - 1];
                }
            }

            return boName;
        }
        #endregion

        /// <summary>
        /// Server-side check for CallInterval. An empty box passes because args.IsValid is left
        /// untouched. A non-empty value that is not an int fails and re-opens the panel, so the
        /// user sees the error after the postback.
        /// </summary>
        protected void m_ValidateCallInterval(object sender, ServerValidateEventArgs args)
        {
            int result = 0;
            if ((!String.IsNullOrEmpty(TextBoxProviderCallInterval.Text)) &&
                (!int.TryParse(TextBoxProviderCallInterval.Text, out result)))
            {
                args.IsValid = false;
                DivEditMessageProvider.Attributes["style"] = "display:block";
            }
        }

        /// <summary>
        /// Same pattern as m_ValidateCallInterval, but the value is parsed as a long to match
        /// CustomLong's type in the bag.
        /// </summary>
        protected void m_ValidateCustomLong(object sender, ServerValidateEventArgs args)
        {
            long result = 0;
            if ((!String.IsNullOrEmpty(TextBoxProviderCustomLong.Text)) &&
                (!long.TryParse(TextBoxProviderCustomLong.Text, out result)))
            {
                args.IsValid = false;
                DivEditMessageProvider.Attributes["style"] = "display:block";
            }
        }

        /// <summary>
        /// Same pattern as m_ValidateCallInterval, applied to the call timeout, which is parsed as
        /// an int number of seconds.
        /// </summary>
        protected void m_ValidateCallTimeout(object sender, ServerValidateEventArgs args)
        {
            int result = 0;
            if ((!String.IsNullOrEmpty(TextBoxProviderCallTimeout.Text)) &&
                (!int.TryParse(TextBoxProviderCallTimeout.Text, out result)))
            {
                args.IsValid = false;
                DivEditMessageProvider.Attributes["style"] = "display:block";
            }
        }

    }// END CLASS DEFINITION MessageProviders
}// END Project namespace
