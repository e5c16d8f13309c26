/*
 * Lets an admin choose which protocol devices the current signup application offers. Devices are
 * read once per page instance and bound to a check box list by name and ID. Each item is checked
 * when the application's settings do not mark it disabled. Update turns every item into an (ID,
 * disabled) pair and passes the full list to ToggleDisableDevices inside a transaction, rolling
 * back and showing the message on error.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.SignUp.Application;
using System.Web.UI.WebControls.WebParts;
using WelmeRel.Online.Directory;
using WelmeRel.SignUp.Web;
using Privitix.DAO;

namespace WelmeRel.SignUp.WebUI
{
    public class SettingsDeviceOptions : WelmeRel.WebControls.TabContent
    {
        /// <summary>
        /// Stays null until Devices is first read, which fills it.
        /// </summary>
        IEnumerable<DeviceDefinition> m_listDevices = null;

        protected CheckBoxList CheckBoxListProtocols;
        protected Button ButtonUpdate;
        protected Label LabelErrorMessage;

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            LabelErrorMessage.Text = string.Empty;
        }

        public override void Load()
        {
            BindControls();
        }

        public override string Title
        {
            get { return "Device Options"; }
        }

        protected override Privitix.Web.ServiceIncludes ServiceIncludes
        {
            get { return Privitix.Web.ServiceIncludes.Javascript; }
        }

        protected SignUpApplication SignUpApp
        {
            get { return this.WebContext.Application as SignUpApplication; }
        }

        /// <summary>
        /// Loads the device list lazily, so one reader call serves the whole page instance.
        /// </summary>
        protected IEnumerable<DeviceDefinition> Devices
        {
            get
            {
                if (m_listDevices == null)
                {
                    DeviceDefinitionReader reader = new DeviceDefinitionReader();
                    m_listDevices = reader.LoadAllForProtocols();
                }

                return m_listDevices;
            }
        }

        protected virtual void BindControls()
        {
            CheckBoxListProtocols.DataSource = Devices;
            // Item text is the device's Name and item value is its ID; the handlers below parse
            // the ID back with int.Parse.
            CheckBoxListProtocols.DataTextField = "Name";
            CheckBoxListProtocols.DataValueField = "ID";
            CheckBoxListProtocols.DataBind();
        }

        protected void CheckBoxListProtocols_DataBound(object sender, EventArgs e)
        {
            try
            {
                CheckBoxList cbl = sender as CheckBoxList;
                foreach (ListItem li in cbl.Items)
                {
                    // Turn these around, and let check devices return true if enabled
                    li.Selected = !SignUpApp.CheckDeviceDisabledSettings(int.Parse(li.Value));
                }
            }
            catch (Exception ex)
            {
                OnError(null, ex);
            }
        }

        protected void ButtonUpdate_Click(object sender, EventArgs e)
        {
            Transaction t = SignUpApp.BeginTransaction();

            try
            {
                // Every item is sent, checked or not. For example, device 4 checked and device 7
                // unchecked give (4, false) and (7, true).
                List<KeyValuePair<int, bool>> listDevices = new List<KeyValuePair<int, bool>>();

                // Reads the items already in the list. This handler does not rebind, so the items
                // must come back with the postback.
                foreach (ListItem li in CheckBoxListProtocols.Items)
                {
                    // Toggle, since list item gets selected means device should be enabled. In settings we mark disabled, so switch true/false
                    listDevices.Add(new KeyValuePair<int, bool>(int.Parse(li.Value), !li.Selected));
                }

                SignUpApp.ToggleDisableDevices(listDevices);

                t.Commit();
            }
            catch (Exception ex)
            {
                t.Rollback();
                OnError(null, ex);
            }
        }

        /// <summary>
        /// Runs the base handler first, then shows the exception's message in preference to
        /// strMessage.
        /// </summary>
        protected override void OnError(string strMessage, Exception ex)
        {
            base.OnError(strMessage, ex);
            if (ex != null)
                LabelErrorMessage.Text = ex.Message;
            else if (strMessage != null)
                LabelErrorMessage.Text = strMessage;
        }
    }
}
