/*
 * Edits a channel notifier: FromNotifier fills the form from a ChannelNotifier, and ToNotifier
 * builds one back from the posted values. Display option 0 means report only, which is stored as
 * the channel named "NONE". Display option 1 means GUI and report, with the channel taken from a
 * list of every channel except NONE. Page_Load refreshes the preview from the message box on each
 * request. OnPreRender attaches the client scripts that insert template variables and show or hide
 * the channel list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Privitix.Text;
using Privitix.Web.UI;
using WelmeRel.Online.Notification.Channel;
using NLog;

namespace WelmeRel.WebControls.Notifiers
{
    public partial class ChannelNotifierControl : UserControlBase, INotifierControl
    {
        Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void Page_Load(object sender, EventArgs e)
        {
            // HTML-encoding keeps markup typed into the message from being rendered in the
            // preview.
            LiteralMessagePreview.Text = HttpUtility.HtmlEncode(TextBoxMessage.Text);

            base.Page_Load(sender, e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The script receives the client IDs of both the dropdown and the message box, so it
            // can act on the rendered elements.
            DropDownListSupportedVariables.Attributes.Add("onchange", "insertVariable('" +
                DropDownListSupportedVariables.ClientID + "', '" + TextBoxMessage.ClientID + "')");

            // Set radiobutton GUI action when clicked
            this.RadioButtonReport.Attributes["onclick"] = "displayControl('" + divChannelRadioButtons.ClientID + "', false)";
            // Report-only passes false and GUI-and-report passes true to displayControl for the
            // channel list's div.
            this.RadioButtonGUIAndReport.Attributes["onclick"] = "displayControl('" + divChannelRadioButtons.ClientID + "', true)";


            // Set radiobuttons caption
            this.RadioButtonReport.Value = Lang.Server["NOTIFIER_CHANNEL_SHOW_IN_REPORT_ONLY"];
            this.RadioButtonGUIAndReport.Value = Lang.Server["NOTIFIER_CHANNEL_SHOW_IN_GUI_AND_REPORT"];

            base.OnPreRender(e);
        }

        public void BindChannelRadioButtonListItems(Int32 iSelectedChannelID)
        {
            WelmeRel.Online.Event.EventChannelReader reader = new WelmeRel.Online.Event.EventChannelReader();

            // Copied into a new list so that NONE can be removed from the choices without touching
            // what the reader returned.
            List<WelmeRel.Online.Event.EventChannel> lstChannels = new List<WelmeRel.Online.Event.EventChannel>(reader.GetAll());
            WelmeRel.Online.Event.EventChannel channelNone = reader.GetChannel("NONE");

            // If NONE is missing, nothing is bound and only an error is logged, so the channel
            // list stays empty.
            if (channelNone != null)
            {
                lstChannels.Remove(channelNone);
                this.RadioButtonListChannels.DataSource = lstChannels;
                this.RadioButtonListChannels.DataTextField = "Name";
                this.RadioButtonListChannels.DataValueField = "ID";
                this.RadioButtonListChannels.DataBind();
                // The first channel is preselected so a choice exists if a report-only notifier is
                // switched to GUI.
                this.RadioButtonListChannels.SelectedIndex = 0;

                // A new notifier (ID 0) or one saved on NONE shows as report only, and the div's
                // style is left unchanged. Any other ID selects GUI, matches the ID as text
                // against the bound values and makes the div visible.
                if (iSelectedChannelID == 0 || iSelectedChannelID == channelNone.ID)
                {
                    this.RadioButtonListDisplayOptions.SelectedIndex = 0;
                }
                // GUI
                else
                {
                    this.RadioButtonListDisplayOptions.SelectedIndex = 1;
                    this.RadioButtonListChannels.SelectedValue = iSelectedChannelID.ToString();
                    this.divChannelRadioButtons.Attributes["style"] = "display:block;";
                }

            }
            else
                m_nlog.Error("Could not find event channel NONE");
        }

        public void BindSupportedVariables(List<TemplateVariable> lstSupportedVariables)
        {
            // Clearing first keeps repeated calls from duplicating entries; the leading "-1" item
            // acts as the caption.
            DropDownListSupportedVariables.Items.Clear();

            DropDownListSupportedVariables.Items.Add(new ListItem(Lang.Server["NOTIFIER_CHANNEL_TEMPLATE_VARIABLES"], "-1"));
            string localizedName;
            foreach (TemplateVariable tVariable in lstSupportedVariables)
            {
                localizedName = Lang.Server[tVariable.Key];
                // A lookup that returns the key itself is treated as missing, so the
                // GenericComponents strings are tried next.
                if (localizedName == tVariable.Key)
                {
                    localizedName = WebContext.Locale.Lang["GenericComponents"].Server[tVariable.Key];
                }
                // The item value is the key in square brackets, for example key K becomes "[K]".
                DropDownListSupportedVariables.Items.Add(new ListItem(localizedName, "[" + tVariable.Key + "]"));
            }
        }

        public void FromNotifier(WelmeRel.Online.Notification.Notifier notifier, ITemplateResolver templateResolver)
        {
            ChannelNotifier channelNoifier = notifier as ChannelNotifier;

            // Any other notifier kind only logs a warning and leaves the form as it is.
            if (channelNoifier != null)
            {
                this.LabelNotifierType.Text = Lang.Server[channelNoifier.NotifierTypeName];
                this.LiteralMessagePreview.Text = HttpUtility.HtmlEncode(channelNoifier.MessageTemplateText);
                this.TextBoxMessage.Text = channelNoifier.MessageTemplateText;

                // An empty template shows the default message as a placeholder and as the preview.
                if (string.IsNullOrEmpty(this.TextBoxMessage.Text))
                {
                    this.TextBoxMessage.Attributes.Add("placeholder", Lang.Server["NOTIFIER_CHANNEL_DEFAULT_MESSAGE"]);
                    this.LiteralMessagePreview.Text = Lang.Server["NOTIFIER_CHANNEL_DEFAULT_MESSAGE"];
                }


                // A null resolver leaves the variable list as it was.
                if (templateResolver != null)
                    this.BindSupportedVariables(templateResolver.SupportedVariables);

                this.BindChannelRadioButtonListItems(channelNoifier.ChannelID);
            }
            else
                m_nlog.Warn("Notifier {0} was not of expected Channel kind", notifier);
        }

        public WelmeRel.Online.Notification.Notifier ToNotifier(int iNotifierID)
        {
            ChannelNotifier channelNoifier = new ChannelNotifier();

            // A positive ID loads the stored notifier so its other fields are kept; otherwise a
            // new one is built.
            if (iNotifierID > 0)
                channelNoifier.LoadByID(iNotifierID);


            channelNoifier.Name = "Channel Notifier";
            // Mono's indentation before the text (tabs after a line break), which a browser posts back, is no part of it.
            this.TextBoxMessage.Text = this.TextBoxMessage.Text.TrimStart('\t');
            // Text equal to the localized default message is stored as empty, matching how
            // FromNotifier displays an empty template. The tab trim above runs before this
            // comparison.
            channelNoifier.MessageTemplateText = this.TextBoxMessage.Text == Lang.Server["NOTIFIER_CHANNEL_DEFAULT_MESSAGE"] ? string.Empty : this.TextBoxMessage.Text;
            channelNoifier.ApplicationID = WebContext.Application.ID;

            // Stays 0 if NONE cannot be found. In the GUI case it is parsed from the selected
            // channel's value, which holds the channel ID.
            Int32 channelID = 0;

            // Hidden
            if (this.RadioButtonListDisplayOptions.SelectedIndex == 0)
            {
                WelmeRel.Online.Event.EventChannelReader reader = new WelmeRel.Online.Event.EventChannelReader();
                WelmeRel.Online.Event.EventChannel channelNone = reader.GetChannel("NONE");

                if (channelNone != null)
                    channelID = channelNone.ID;
                else
                    m_nlog.Error("Could not find event channel NONE");
            }
            // GUI
            else
                channelID = int.Parse(this.RadioButtonListChannels.SelectedValue);

            channelNoifier.ChannelID = channelID;

            // The notifier is returned without being saved here.
            return channelNoifier;
        }
    }
}
