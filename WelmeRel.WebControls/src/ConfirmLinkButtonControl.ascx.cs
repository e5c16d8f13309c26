/*
 * Code-behind for a two-stage confirm link: a pre-confirm panel with one link, and a confirm panel
 * with a message, a cancel link and the link that carries the real command. Switching between the
 * panels happens in the browser, where the links' onclick handlers call confirmAction with the two
 * panel client IDs and return false, so they do not post back. The string properties read and
 * write the child controls, so they need those fields set from the markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace WelmeRel.WebControls
{
    public class ConfirmLinkButtonControl : Privitix.Web.UI.UserControlBase
    {
        protected Panel PanelConfirmLinkButtonWrapper;
        protected Panel PanelPreConfirm;
        protected LinkButton LinkButtonPreConfirm;
        protected Panel PanelConfirm;
        protected Label LabelConfirmMessage;
        protected LinkButton LinkButtonCancel;
        protected LinkButton LinkButtonConfirmed;

        protected override void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
            }

            base.Page_Load(sender, e);
        }

        public string LabelConfirmMessageStyleAttribute
        {
            get {return LabelConfirmMessage.Attributes["style"]; }
            set {LabelConfirmMessage.Attributes["style"] = value; }
        }

        public string LabelConfirmMessageText
        {
            get { return LabelConfirmMessage.Text; }
            set { LabelConfirmMessage.Text = value; }
        }

        public string LinkButtonConfirmedText
        {
            get { return LinkButtonConfirmed.Text; }
            set { LinkButtonConfirmed.Text = value; }
        }

        public string LinkButtonPreConfirmedText
        {
            get { return LinkButtonPreConfirm.Text; }
            set { LinkButtonPreConfirm.Text = value; }
        }

        public string LinkButtonCancelText
        {
            get { return LinkButtonCancel.Text; }
            set { LinkButtonCancel.Text = value; }
        }

        public string LinkButtonConfirmedCommandName
        {
            get { return LinkButtonConfirmed.CommandName; }
            set { LinkButtonConfirmed.CommandName = value; }
        }

        public string LinkButtonConfirmedCommandArgument
        {
            get { return LinkButtonConfirmed.CommandArgument; }
            set { LinkButtonConfirmed.CommandArgument = value; }
        }

        /// <summary>
        /// Shows the pre-confirm panel when bPreConfirmPanelVisible is true and the confirm panel
        /// otherwise, using inline display styles. Example: (true, true) gives the pre-confirm link
        /// confirmAction(true, ...) and the cancel link confirmAction(false, ...). When the link is
        /// disabled, its onclick is left unchanged.
        /// </summary>
        public void SetPreConfirmState(bool bPreConfirmPanelVisible, bool bPreConfirmButtonEnabled)
        {
            LinkButtonPreConfirm.Enabled = bPreConfirmButtonEnabled;
            PanelPreConfirm.Attributes["style"] = bPreConfirmPanelVisible ? "display:block" : "display:none";
            PanelConfirm.Attributes["style"] = bPreConfirmPanelVisible ? "display:none" : "display:block";

            string strPreConfirmPanelVisible = bPreConfirmPanelVisible ? "true" : "false";

            if (bPreConfirmButtonEnabled)
                LinkButtonPreConfirm.Attributes["onclick"] =
                "javascript:confirmAction(" + strPreConfirmPanelVisible + ",'" + PanelPreConfirm.ClientID + "','" + PanelConfirm.ClientID + "'); return false;";

            // The cancel link always gets the opposite flag.
            strPreConfirmPanelVisible = bPreConfirmPanelVisible ? "false" : "true";
            LinkButtonCancel.Attributes["onclick"] =
                "javascript:confirmAction(" + strPreConfirmPanelVisible + ",'" + PanelPreConfirm.ClientID + "','" + PanelConfirm.ClientID + "'); return false;";
        }

        /// <summary>
        /// Sets any attribute on the pre-confirm link; a later SetPreConfirmState with the link
        /// enabled overwrites onclick.
        /// </summary>
        public void SetLinkButtonPreConfirmAttribute(string strAttributeName, string strAttributeValue)
        {
            LinkButtonPreConfirm.Attributes[strAttributeName] = strAttributeValue;
        }

        
    }
}
