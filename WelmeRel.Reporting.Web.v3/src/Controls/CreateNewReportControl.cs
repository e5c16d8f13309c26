/*
 * Fills a drop-down with every report definition sorted by name plus a trailing empty choice, and
 * on Next passes the chosen definition ID to the "Manage Reports" tab as a new report. Initialize
 * and OnLoaded both bind the list, OnLoaded only on the first request, and an exception while
 * binding is raised through ControlError instead of propagating.
 */
using System;
using System.IO;
using System.Web;
using Privitix.Directory;
using System.Collections.Generic;
using Privitix.Web.UI;
using System.Collections.Specialized;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class CreateNewReportControl : UserControlBase, ILayoutContent
    {
        /// <summary>
        /// The empty default delegate lets the control raise the event without a null check even
        /// when nobody subscribed.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError = delegate { };

        protected System.Web.UI.WebControls.DropDownList DropDownListTemplates;
        protected System.Web.UI.WebControls.Button ButtonNext;

        #region ILayoutContent Members

        public void Initialize()
        {
            try
            {
                BindDropDownListTemplates();
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        public void OnLoaded(bool bIsPostBack)
        {
            try
            {
                // Rebinding on a postback would clear the items and lose the user's selection
                // before ButtonNext_Clicked reads it.
                if (!bIsPostBack)
                {
                    BindDropDownListTemplates();
                }
            }
            catch (Exception ex)
            {
                ControlError(this, new ErrorEventArgs(ex));
            }
        }

        #endregion

        protected virtual void ButtonNext_Clicked(object sender, EventArgs e)
        {
            NameValueCollection args = new NameValueCollection();
            args["New"] = "true";
            args["ReportDefinitionID"] = DropDownListTemplates.SelectedValue;
            var idx = ((ITabLayoutPage)Page).GetPageIndex("Manage Reports");
            ((ITabLayoutPage)Page).NavigateTo(idx.Key, idx.Value, args);
        }
        protected void BindDropDownListTemplates()
        {
            DropDownListTemplates.Items.Clear();
            ReportDefinitionReader reader = new ReportDefinitionReader();
            List<ReportDefinition> rdList = new List<ReportDefinition>(reader.GetAll());
            rdList.Sort(delegate(ReportDefinition a, ReportDefinition b)
            {
                // Case-insensitive invariant comparison, so "alpha" sorts before "Beta".
                return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
            });

            foreach (ReportDefinition rd in rdList)
            {
                DropDownListTemplates.Items.Add(new System.Web.UI.WebControls.ListItem(rd.Name, rd.ID.ToString()));
            }
            // Added after the sort so the empty choice stays last; its value "0" is what
            // ButtonNext_Clicked sends as ReportDefinitionID when it is picked.
            DropDownListTemplates.Items.Add(new System.Web.UI.WebControls.ListItem("Empty (Advanced)", "0"));
        }
    }
}
