/*
 * Edits a job notifier's chosen template variable and the three text values for accept, start and
 * finish. FromNotifier fills the variable dropdown from the resolver's supported variables before
 * selecting one, then fills the textboxes with stored values or defaults; ToNotifier copies the
 * dropdown and textboxes onto a new or loaded JobNotifier.
 */
using System;
using System.Collections.Generic;
using Privitix.Text;
using Privitix.Logging;

using WelmeRel.WebControls.Notifiers;
using WelmeRel.Online.Notification;
using WelmeRel.Dispatch.Notification;

namespace WelmeRel.Dispatch.Web.Controls.Notifiers
{
    public partial class JobNotifierControl : Privitix.Web.UI.UserControlBase, INotifierControl
    {
        public override string LanguageModuleName
        {
            get { return "Dispatch"; }
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            lblNotifierTypeName.Text = Lang.Server["NOTIFIER_TYPE_NAME_JOB"];
            lblVariable.Text = Lang.Server["DISPATCH_NTFR_VARIABLE"];
            lblAcceptValue.Text = Lang.Server["DISPATCH_NTFR_ACCEPTVALUE"];
            lblStartValue.Text = Lang.Server["DISPATCH_NTFR_STARTVALUE"];
            lblFinishValue.Text = Lang.Server["DISPATCH_NTFR_FINISHVALUE"];
        }

        public Notifier ToNotifier(int iNotifierID)
        {
            JobNotifier notifier = new JobNotifier();
            // An ID of zero or less starts from a new notifier; either way the four edited fields
            // are overwritten from the form.
            if (iNotifierID > 0)
                notifier.LoadByID(iNotifierID);

            notifier.Variable = ddlVariable.SelectedValue;
            notifier.AcceptValue = tbAcceptValue.Text;
            notifier.StartValue = tbStartValue.Text;
            notifier.FinishValue = tbFinishValue.Text;

            return notifier;
        }

        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            JobNotifier jobNotifier = notifier as JobNotifier;
            if (jobNotifier != null)
            {
                // Binding must come first, since SelectedValue can only pick an item already in
                // the list.
                BindVariables(templateResolver.SupportedVariables);
                try
                {
                    ddlVariable.SelectedValue = (!String.IsNullOrEmpty(jobNotifier.Variable) ? jobNotifier.Variable : "JobAssignmentState");
                }
                catch (Exception) { ddlVariable.SelectedValue = ""; }
                tbAcceptValue.Text = !String.IsNullOrEmpty(jobNotifier.AcceptValue) ? jobNotifier.AcceptValue : "accept";
                tbStartValue.Text = !String.IsNullOrEmpty(jobNotifier.StartValue) ? jobNotifier.StartValue : "start";
                tbFinishValue.Text = !String.IsNullOrEmpty(jobNotifier.FinishValue) ? jobNotifier.FinishValue : "finish";
            }
        }

        private void BindVariables(List<TemplateVariable> lstVariables)
        {
            // Clearing first keeps repeated calls from duplicating items.
            ddlVariable.Items.Clear();
            ddlVariable.Items.Add(new System.Web.UI.WebControls.ListItem("", ""));

            foreach (TemplateVariable variable in lstVariables)
            {
                // Keys already present are skipped, so a key repeated in the list appears once.
                System.Web.UI.WebControls.ListItem item = ddlVariable.Items.FindByValue(variable.Key);
                if (item == null)
                {
                    string strVariableName = Lang.Server[variable.Key];
                    // A lookup that returns the key itself is treated as missing from the Dispatch
                    // module, and the GenericComponents module is tried instead.
                    if (strVariableName == variable.Key)
                    {
                        strVariableName = WebContext.Locale.Lang["GenericComponents"].Server[variable.Key];
                    }
                    ddlVariable.Items.Add(new System.Web.UI.WebControls.ListItem(strVariableName, variable.Key));
                }
            }
        }
    }
}
