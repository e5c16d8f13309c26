/*
 * Runs the admin page, which has three tabs: settings, form code and e-mail. Each tab holds a
 * nested MultiView of TabContent panels, and those panels are listed in a side menu. Clicking a
 * tab sets the outer MultiView's active view; its ActiveViewChanged handler then drops the cached
 * panel list, highlights the tab and opens that tab's first panel. A menu "select" command opens
 * the panel whose ID it carries, and opening a panel calls its Load, copies its Title to the page
 * title and rebinds the menu. Errors from these handlers go to OnError, which fills
 * LabelErrorMessage and writes to the log.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using WelmeRel.SignUp.Web;
using Privitix.Directory;
using Privitix.Localization;
using WelmeRel.Online.Directory;
using View = System.Web.UI.WebControls.View;


namespace WelmeRel.SignUp.WebUI
{
    public class Admin : SignUpWebApplication
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected PlaceHolder PlaceHolderTabSettingsSelected;
        protected LinkButton LinkButtonSettingsSelected;
        protected PlaceHolder PlaceHolderTabSettingsUnselected;
        protected LinkButton LinkButtonSettingsUnselected;
        protected PlaceHolder PlaceHolderTabFormCodeSelected;
        protected LinkButton LinkButtonFormCodeSelected;
        protected PlaceHolder PlaceHolderTabFormCodeUnselected;
        protected LinkButton LinkButtonFormCodeUnselectecd;
        protected PlaceHolder PlaceHolderTabEmailSelected;
        protected LinkButton LinkButtonEmailSelected;
        protected PlaceHolder PlaceHolderTabEmailUnselected;
        protected LinkButton LinkButtonEmailUnselected;
        protected DataList DataListMenu;
        protected LinkButton LinkButtonLogOut;
        protected MultiView MultiViewTabContent;
        protected View ViewSettings;
        protected MultiView ViewSettingsSub;
        protected SettingsApplicationSettings ApplicationSettings;
        protected View View1;
        protected SettingsDeviceOptions DeviceOptions;
        protected View View2;
        protected SettingsSignUpSites SignUpSites;
        protected View ViewCode;
        protected MultiView ViewCodeSub;
        protected FormCode FormCode;
        protected View ViewEmail;
        protected MultiView ViewEmailSub;
        protected EmailTemplate EmailTemplate;
        protected Label LabelErrorMessage;

        #region page events

        /// <summary>
        /// Shows the caller's details message if one is given, otherwise the exception's message.
        /// The exception is logged with its type name and message, and the details message is
        /// logged in every case, even when it is null.
        /// </summary>
        protected override void OnError(string strDetailsMessage, Exception ex)
        {
            string strStacktrace = string.Empty;
            if (strDetailsMessage != null)
            {
                LabelErrorMessage.Text = strDetailsMessage;
            }
            else if (ex != null)
            {
                LabelErrorMessage.Text = ex.Message;
            }

            if (ex != null)
            {
                m_nlog.ErrorException(ex.GetType().FullName, ex);
                m_nlog.Error("Exception Message = {0}", ex.Message);
            }

            m_nlog.Error("Error. Message = {0}", strDetailsMessage);
        }

        /// <summary>
        /// Cleared on each request so that a message from an earlier postback does not stay on the
        /// page.
        /// </summary>
        protected override void OnPageLoad(object sender, EventArgs e)
        {
            LabelErrorMessage.Text = string.Empty;
        }

        #endregion
     
        protected override bool CheckAccess
        {
            get 
            {
                return true;
            }
        }

        #region page control logic

        /// <summary>
        /// Caches the active tab's panels. CurrentSubContent builds it once per page instance, and
        /// it is reset to null when the tab changes.
        /// </summary>
        private List<WelmeRel.WebControls.TabContent> m_listContent = null;
        /// <summary>
        /// Collects, in view order, the TabContent controls that sit directly in each View of the
        /// active tab's nested MultiView. m_SetActiveSubContent uses a panel's position in this
        /// list as its view index, so each View must hold exactly one such control. When there is
        /// no nested MultiView the list is empty.
        /// </summary>
        protected List<WelmeRel.WebControls.TabContent> CurrentSubContent
        {
            get
            {
                if (m_listContent == null)
                {
                    m_listContent = new List<WelmeRel.WebControls.TabContent>();
                    MultiView mvsub = GetActiveSubContentMultiView();
                    if (mvsub != null)
                    {
                        foreach (View v in mvsub.Views)
                        {
                            foreach (Control c in v.Controls)
                            {
                                WelmeRel.WebControls.TabContent tc = c as WelmeRel.WebControls.TabContent;
                                if (tc != null)
                                    m_listContent.Add(tc);
                            }
                        }
                    }
                }
                return m_listContent;
            }
        }

        /// <summary>
        /// Returns the first MultiView that is a direct child of the outer tab's active view, or
        /// null when there is none.
        /// </summary>
        protected MultiView GetActiveSubContentMultiView()
        {
            View active = MultiViewTabContent.GetActiveView();
            MultiView mvsub = null;
            foreach (Control c in active.Controls)
            {
                mvsub = c as MultiView;
                if (mvsub != null)
                {
                    break;
                }
            }
            return mvsub;
        }

        /// <summary>
        /// Precondition: tc must be in CurrentSubContent. Its index, e.g. 2, picks Views[2] of the
        /// nested MultiView and also becomes the menu's SelectedIndex, so the menu highlights the
        /// opened panel. A tc that is not in the list gives index -1, the view lookup throws, and
        /// the calling handlers pass that exception to OnError.
        /// </summary>
        private void m_SetActiveSubContent(WelmeRel.WebControls.TabContent tc)
        {
            int i = CurrentSubContent.IndexOf(tc);
            MultiView mvsub = GetActiveSubContentMultiView();
            mvsub.SetActiveView(mvsub.Views[i]);
            tc.Load();
            this.Page.Title = tc.Title;
            DataListMenu.SelectedIndex = i;
            DataListMenu.DataSource = CurrentSubContent;
            DataListMenu.DataBind();
        }

        protected void LinkButtonSettings_Click(object sender, EventArgs e)
        {
            MultiViewTabContent.SetActiveView(ViewSettings);
        }

        protected void LinkButtonFormCode_Click(object sender, EventArgs e)
        {
            MultiViewTabContent.SetActiveView(ViewCode);
        }

        protected void LinkButtonEmail_Click(object sender, EventArgs e)
        {
            MultiViewTabContent.SetActiveView(ViewEmail);
        }

        /// <summary>
        /// First hides every selected placeholder and shows every unselected one, then flips only
        /// the pair that belongs to the given view. A view other than the three tabs leaves all
        /// tabs unselected.
        /// </summary>
        protected void SetSelectedTab(View view)
        {
            PlaceHolderTabSettingsSelected.Visible = false;
            PlaceHolderTabSettingsUnselected.Visible = true;
            PlaceHolderTabFormCodeSelected.Visible = false;
            PlaceHolderTabFormCodeUnselected.Visible = true;
            PlaceHolderTabEmailSelected.Visible = false;
            PlaceHolderTabEmailUnselected.Visible = true;

            if (view == ViewSettings)
            {
                PlaceHolderTabSettingsSelected.Visible = true;
                PlaceHolderTabSettingsUnselected.Visible = false;
            }
            else if (view == ViewCode)
            {
                PlaceHolderTabFormCodeSelected.Visible = true;
                PlaceHolderTabFormCodeUnselected.Visible = false;
            }
            else if (view == ViewEmail)
            {
                PlaceHolderTabEmailSelected.Visible = true;
                PlaceHolderTabEmailUnselected.Visible = false;
            }
        }

        protected void MultiViewTabContent_ActiveViewChanged(object sender, EventArgs e)
        {
            try
            {
                // This reset must come first, because otherwise CurrentSubContent would still
                // return the previous tab's panels.
                m_listContent = null;
                SetSelectedTab(MultiViewTabContent.GetActiveView());
                // The new tab always opens on its first panel. A tab without panels throws on
                // index 0, and the exception reaches OnError.
                m_SetActiveSubContent(CurrentSubContent[0]);
            }
            catch (Exception ex)
            {
                OnError(null, ex);
            }
        }

        protected void DataList_ItemCommand(object source, DataListCommandEventArgs e)
        {
            try
            {
                switch (e.CommandName)
                {
                    case "select":
                        // Matches the command argument against the control IDs of the active tab's
                        // panels. If none matches, Find returns null and m_SetActiveSubContent
                        // throws into the catch below.
                        WelmeRel.WebControls.TabContent tc = CurrentSubContent.Find(x => x.ID == (String)e.CommandArgument);
                        m_SetActiveSubContent(tc);
                        break;
                }
            }
            catch (Exception ex)
            {
                OnError(null, ex);
            }
        }
        #endregion

        protected void LinkButtonLogOut_Click(object sender, EventArgs e)
        {
            LogOut();
        }
    }
}
