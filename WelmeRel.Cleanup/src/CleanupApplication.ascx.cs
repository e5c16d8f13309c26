/*
 * Lets a user pick one vehicle-tracker application from a drop-down and edit its per-application
 * cleanup periods through a nested CleanupControl. On first load the list is filled. Changing the
 * selection shows the cleanup and button placeholders and initializes the nested control with the
 * chosen ID. Saving is handed to that control. An exception in any of these steps is logged and
 * shown in a status panel found on the parent control.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Web.UI;
using WelmeRel.Cleanup.Providers;

namespace WelmeRel.Cleanup
{
    public class CleanupApplication : UserControl, ILayoutContent
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected DropDownList DropDownListApplication;
        protected PlaceHolder PlaceHolderCleanup;
        protected CleanupControl CleanupControl;
        protected PlaceHolder PlaceHolderButtonBox;
        protected Button ButtonSave;

        public void OnLoaded(bool bIsPostBack)
        {
            if (bIsPostBack == false)
            {
                try
                {
                    m_InitApplication();
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.Message, exc);

                    SetStatus(exc.Message, "error");
                }
            }
        }

        private void m_InitApplication()
        {
            DropDownListApplication.Items.Clear();
            // The blank entry with value "0" comes first so that no application is preselected.
            // Choosing it again hides the settings in
            // DropDownListApplication_SelectedIndexChanged.
            DropDownListApplication.Items.Add(new ListItem("", "0"));

            List<ListItem> listItem = new List<ListItem>();
            ApplicationReader appReader = new ApplicationReader();
            foreach (ApplicationBag appBag in appReader.GetAll(0, -1))
            {
                Application app = new Application();
                // Each application is loaded in full because the BOType used for filtering comes
                // from the loaded Application, not from the bag.
                app.LoadByID(appBag.ID);

                if (String.Compare(app.BOType, "WelmeRel.VehicleTracker.VehicleTrackerApplication",
                    StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    listItem.Add(new ListItem(appBag.Name, appBag.ID.ToString()));
                }
            }
            // Only the filtered entries are sorted, case-insensitively by display text, and they
            // are added after the blank entry, so it stays on top.
            listItem.Sort(delegate(ListItem a, ListItem b)
            {
                return String.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
            });
            DropDownListApplication.Items.AddRange(listItem.ToArray());
        }

        protected void DropDownListApplication_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The blank entry converts to 0, which hides both placeholders and skips InitControl.
            int iAppID = Convert.ToInt32(DropDownListApplication.SelectedValue);
            PlaceHolderCleanup.Visible = iAppID > 0;
            PlaceHolderButtonBox.Visible = iAppID > 0;

            if (iAppID > 0)
            {
                try
                {
                    CleanupControl.InitControl(iAppID);
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.Message, exc);

                    SetStatus(exc.Message, "error");
                }
            }
        }

        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                CleanupControl.Save();

                SetStatus("Settings saved successfully!", "success");
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.Message, exc);

                SetStatus(exc.Message, "error");
            }
        }

        private void SetStatus(string strMessage, string strType)
        {
            // The parent must contain a Panel with ID PanelStatus that holds a Label with ID
            // LabelStatus.
            Panel panelStatus = (Panel)Parent.FindControl("PanelStatus");
            Label labelStatus = (Label)panelStatus.FindControl("LabelStatus");

            labelStatus.Text = strMessage;
            // The type passed in, "error" or "success", becomes the panel's CSS class.
            panelStatus.CssClass = strType;
            panelStatus.Visible = true;
        }
    }
}
