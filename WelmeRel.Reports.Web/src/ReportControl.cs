/*
 * Builds a report picker for the current application and passes each report's URL to client
 * script. The ReportViewers property loads the application's HTML report viewers once per control
 * instance and caches them. CreatePath turns each viewer into a resolved URL that carries the
 * application id. Page_Load uses those URLs to register a client array, and on the first load it
 * also fills the drop-down, sorted by translated name. Errors go through OnReportControlError,
 * which logs them and shows the message on the control.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Web.UI;
using WelmeRel.Online.Reporting;
using WelmeRel.Online.Directory;

using System.Collections.Generic;
using NLog;
using Privitix.DAO;

namespace WelmeRel.Reports.Web
{
    public class ReportControl : UserControlBase
    {
        /// <summary>
        /// Shared by every instance of the control, so log entries are grouped under this class
        /// name.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected DropDownList DropDownListReports;
        protected HtmlInputButton btnOpenReport;
        protected Label LabelErrorMessage;

        /// <summary>
        /// Cache for the ReportViewers property, filled on the first read that finds it empty.
        /// </summary>
        private List<ReportViewer> m_listHtmlReports = new List<ReportViewer>();

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            try
            {              
                // Cleared on each request so an error message shows only for the request that
                // raised it.
                LabelErrorMessage.Text = string.Empty;
                if (!IsPostBack)
                {
                    Translate();
                    this.BindControls();
                }

                // Runs on postbacks as well, because client script registrations last only for the
                // current request; entry key 0 holds the resolved reports root, and each viewer's
                // entry is keyed by its ID.
                this.Page.ClientScript.RegisterArrayDeclaration("arrReportViewers", string.Format("{{0:'{0}'}}", this.m_ResolveUrl("~/Reports/")));
                foreach (ReportViewer rv in ReportViewers)
                {
                    string path = this.CreatePath(rv);
                    // Viewers that are not HtmlReportViewer yield null and get no client entry.
                    if (path != null)
                    {
                        this.Page.ClientScript.RegisterArrayDeclaration("arrReportViewers", "{" + rv.ID + ":'" + path + "'}");
                    }
                }
            }
            catch (Exception ex)
            {                
                OnReportControlError(string.Format("Error in ReportControl. Message = {0}", ex.Message) , ex);
            }
        }

        
        
        protected void Translate()
        {
            btnOpenReport.Value = WebContext.Locale.Lang["Reports"].Server["REPORTING_REPORTCONTROL_BTN_SELECT"];
        }

        protected virtual void BindControls()
        {
            BindDropDownListReports();
        }


        protected virtual void BindDropDownListReports()
        {
            DropDownListReports.Items.Clear();

            List<ListItem> listItems = new List<ListItem>();
            foreach (ReportViewer rv in ReportViewers)
            {
                string path = this.CreatePath(rv);
                if (path != null)
                {
                    // The display text is the viewer's Name translated through Lang.Server, and
                    // the value is the URL from CreatePath.
                    ListItem li = new ListItem(Lang.Server[rv.Name], path);
                    listItems.Add(li);
                }
            }

            // Sorts on the translated text with an invariant, case-insensitive compare, so the
            // order follows the localized names.
            listItems.Sort(
                    delegate(ListItem a, ListItem b)
                    {
                        return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
                    }
            );

            foreach (ListItem li in listItems)
            {
                DropDownListReports.Items.Add(li);
            }
        }

        /// <summary>
        /// Returns null for any viewer that is not an HtmlReportViewer. For example, base
        /// "~/Reports/" and file "a.aspx?x=1" with application 7 resolve to
        /// ".../Reports/a.aspx?x=1&amp;appid=7"; ReportPage.Page_Load reads that appid into the
        /// session cookie.
        /// </summary>
        private string CreatePath(ReportViewer rv)
        {
            string result = null;
            HtmlReportViewer hrv = rv as HtmlReportViewer;
            if (hrv != null)
            {
                result = this.m_ResolveUrl(hrv.ReportBasePath + hrv.ReportFilePath);
                // Adds appid with "&" when the path already has a query string and with "?"
                // otherwise.
                if (result.Contains("?"))
                    result += "&appid=" + WebContext.Application.ID;
                else
                    result += "?appid=" + WebContext.Application.ID;
            }

            return result;
        }

        private string m_ResolveUrl(string strVirtualPath)
        {
            return this.ResolveUrl(strVirtualPath);
        }

        protected List<ReportViewer> ReportViewers
        {
            get
            {
                // The cache counts as unfilled whenever it is empty, so an application with no
                // HTML viewers queries the reader again on every access.
                if (m_listHtmlReports.Count == 0)
                {
                    //Load reports from DB if not done before.                
                    ReportViewerTypeInstanceReader reader = ReportViewerTypeInstanceReader.GetReader();
                    foreach (ReportViewer rv in reader.GetByApplication(WebContext.Application.ID))
                    {
                        // Only Html viewers are kept; CreatePath also requires the
                        // HtmlReportViewer type.
                        if (rv.Type == ViewerType.Html)
                            this.m_listHtmlReports.Add(rv);
                    }
                }
                return this.m_listHtmlReports;
            }
        }

        protected virtual void OnReportControlError(string strMessage, Exception ex)
        {
            // The exception and its stack are logged first, then the readable message, which is
            // also shown in LabelErrorMessage.
            m_nlog.ErrorException(ex.GetType().FullName, ex);
            m_nlog.Error(strMessage);

            
            LabelErrorMessage.Text = strMessage;
        }

        protected void GridViewStoredReports_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            HyperLink linkTemp = e.Row.FindControl("HyperLinkRender") as HyperLink;
            if (linkTemp != null)
            {
                linkTemp.NavigateUrl = "blaj.html";
            }
        }
    }
}
