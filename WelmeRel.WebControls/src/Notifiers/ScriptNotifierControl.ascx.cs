/*
 * Lets a user edit a notifier that runs a script, and converts between the form and a
 * ScriptNotifier. The script text is shown read-only and edited through a client-side editor
 * opened in the parent window. Execution modes appear as a checkbox list built from every mode the
 * writer reports, and included namespaces travel as a semicolon-separated hidden field. ToNotifier
 * and FromNotifier copy these values in opposite directions, and RefreshControl rebuilds the mode
 * list while keeping the ticked modes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using NLog;
using Privitix.Scripting;
using Privitix.Web.UI;
using WelmeRel.Online.Notification.Script;
using WelmeRel.Online.Notification;
using WelmeRel.Presentation;

namespace WelmeRel.WebControls.Notifiers
{
    public class ScriptNotifierControl : UserControlBase, INotifierControl, IRefreshableControl
    {
        protected TextBox TextBoxScript;
        protected Button ButtonEditScript;
        protected HtmlGenericControl divNotificationFrequency;
        protected CheckBoxList CheckBoxListTags;
        protected Panel PanelNotificationFrequencyButtons;
        protected HiddenField HiddenFieldEditorContext;
        protected HiddenField HiddenFieldSelectedNamespaces;

        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Registers NotifierControls.js from the control's own directory once per page, keyed by
        /// name, so several instances add a single include.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
            // check if the client script has been registered already (this page calls some JS methods when scripts are saved)
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("NotifierControls.js"))
            {
                string strScriptVirtualPath = System.Web.VirtualPathUtility.GetDirectory(AppRelativeVirtualPath);
                strScriptVirtualPath = VirtualPathUtility.ToAbsolute(strScriptVirtualPath);
                Page.ClientScript.RegisterClientScriptInclude("NotifierControls.js", strScriptVirtualPath + "NotifierControls.js");
            }
            
            base.Page_Load(sender, e);

            // The box is read-only in the browser; changes come only through the script editor
            // opened by the button below.
            TextBoxScript.Attributes.Add("readonly", "readonly");

            ButtonEditScript.Text = WebContext.Locale.Lang[LanguageModuleName].Server["Edit"];
            // The button opens the parent window's editor with the script type "Notifier" and
            // returns false so no postback happens.
            ButtonEditScript.OnClientClick = string.Format("window.parent.Privitix.EventRuleForm.instance.openScriptEdit(this, '{0}'); return false;", ScriptType.ToString());
        }

        public Privitix.Scripting.ScriptType ScriptType
        {
            get { return Privitix.Scripting.ScriptType.Notifier; }
        }

        #region INotifierControl Members

        /// <summary>
        /// Loads the existing notifier when iNotifierID is positive, then overwrites script, modes,
        /// application and a UTC timestamp from the form.
        /// </summary>
        public WelmeRel.Online.Notification.Notifier ToNotifier(int iNotifierID)
        {
            ScriptNotifier scriptNotifier = new ScriptNotifier();
            if (iNotifierID > 0)
            {
                scriptNotifier.LoadByID(iNotifierID);
            }

            scriptNotifier.Name = "Script Notifier";
            scriptNotifier.Script = TextBoxScript.Text;
            scriptNotifier.ScriptExecutionMode = new ScriptExecutionModeWriter(GetSelectedExecutionModes().ToArray());
            scriptNotifier.ApplicationID = WebContext.Application.ID;
            scriptNotifier.ServerTimeStamp = DateTime.UtcNow;
            
            // Clears include files first so namespaces removed in the form do not stay on the
            // notifier.
            scriptNotifier.ClearIncludeFiles();

            // Empty entries are dropped, so "a;;b;" adds a and b.
            string[] tags = HiddenFieldSelectedNamespaces.Value.Split(new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string tag in tags)
            {
                scriptNotifier.SetIncludeFile(tag);
            }

            return scriptNotifier;
        }

        public void FromNotifier(WelmeRel.Online.Notification.Notifier notifier, Privitix.Text.ITemplateResolver templateResolver)
        {
            ScriptNotifier scriptNotifier = notifier as ScriptNotifier;
            if (scriptNotifier != null)
            {
                TextBoxScript.Text = scriptNotifier.Script;
                // Ticks the modes stored on the notifier; the namespaces are joined with ";" in
                // the format ToNotifier splits.
                List<int> tags = new List<int>(scriptNotifier.ScriptExecutionMode.GetExecutionModes());
                BindExecutionModes(tags);

                HiddenFieldSelectedNamespaces.Value = String.Join(";", scriptNotifier.IncludeFiles.ToArray());

                // Read-only notifiers keep their modes visible but not changeable.
                CheckBoxListTags.Enabled = !notifier.ReadOnlyUI;
                PanelNotificationFrequencyButtons.Visible = !notifier.ReadOnlyUI;
            }
            else
            {
                // A notifier of another kind leaves the form unchanged and is only logged.
                m_nlog.Warn("Notifier {0} was not of expected Script kind", notifier);
            }
        }

        #endregion // INotifierControl

        #region IRefreshableControl
        /// <summary>
        /// The ticked modes are read before BindExecutionModes clears the list, so they survive the
        /// rebuild; clearing the cache makes the available modes be fetched again.
        /// </summary>
        public void RefreshControl()
        {
            m_lstScriptExecutionModes = null;
            BindExecutionModes(GetSelectedExecutionModes());
        }
        #endregion // IRefreshableControl Members

        #region Properties
        /// <summary>
        /// Cache of every mode as key and language key; filled on first read of
        /// ScriptExecutionModes.
        /// </summary>
        private List<KeyValuePair<int, string>> m_lstScriptExecutionModes = null;

        /// <summary>
        /// A list of all available (not necessary used) ScriptExecutionMode's
        /// </summary>
        protected List<KeyValuePair<int, string>> ScriptExecutionModes
        {
            get
            {
                if (m_lstScriptExecutionModes == null)
                {
                    m_lstScriptExecutionModes = ScriptExecutionModeWriter.GetAllExecutionModes();
                }

                return m_lstScriptExecutionModes;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the checkbox list with translated names, using the mode key as item value, and
        /// ticks each mode in lstIncludedExecutionModes.
        /// </summary>
        public void BindExecutionModes(List<int> lstIncludedExecutionModes)
        {
            CheckBoxListTags.Items.Clear();
            foreach (KeyValuePair<int, string> exMode in ScriptExecutionModes)
            {
                ListItem item = new ListItem(base.Lang.Server[exMode.Value], exMode.Key.ToString());
                item.Selected = lstIncludedExecutionModes.Contains(exMode.Key);
                CheckBoxListTags.Items.Add(item);
            }
        }

        /// <summary>
        /// Returns the keys of the ticked items, parsed back from the values set in
        /// BindExecutionModes.
        /// </summary>
        private List<int> GetSelectedExecutionModes()
        {
            List<int> lstTags = new List<int>();
            foreach (ListItem li in CheckBoxListTags.Items)
            {
                if (li.Selected)
                {
                    lstTags.Add(int.Parse(li.Value));
                }
            }

            return lstTags;
        }



    }
}
