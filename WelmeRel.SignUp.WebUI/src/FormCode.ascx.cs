/*
 * Shows sample HTML code for a signup form. It reads signup_template.html under ScriptApplication,
 * fills its placeholders with this server's base URL and the current application ID, and places
 * the result in LiteralSampleHtml. Any read failure is shown on LabelErrorMessage and passed on to
 * the base handler.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.IO;

namespace WelmeRel.SignUp.WebUI
{
    public class FormCode : WelmeRel.WebControls.TabContent
    {
        protected Label LabelErrorMessage;
        protected Literal LiteralSampleHtml;

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            LabelErrorMessage.Text = string.Empty;
        }

        public override void Load()
        {
            try
            {
                LiteralSampleHtml.Text = GetSampleHtmlString();
            }
            catch (Exception ex)
            {
                OnError("Error parsing sample code file", ex);
            }
        }

        protected string GetSampleHtmlString()
        {
            // If the file is missing, FileStream throws, and Load reports that as "Error parsing
            // sample code file" together with the exception's message.
            string htmlFilePath = Server.MapPath(Path.Combine("ScriptApplication", @"signup_template.html"));
            StringBuilder sb = new StringBuilder();
            using (FileStream fs = new FileStream(htmlFilePath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    sb.Append(sr.ReadToEnd());
                }
            }
            // Both path placeholders receive the same base URL, and each Replace acts on every
            // occurrence in the template.
            sb.Replace("[SIGNUP_SERVICE_PATH]", m_ApplicationBasePath);
            sb.Replace("[APP_ID]", WebContext.Application.ID.ToString());
            sb.Replace("[SERVER_APP_PATH]", m_ApplicationBasePath);
            sb.Replace("\t", "  ");
            return sb.ToString();
        }

        string m_ApplicationBasePath
        {
            get
            {
                return Privitix.Web.Url.ResolveApplicationBaseUrl(HttpContext.Current).Replace("/SignUp", string.Empty);
            }
        }

        /// <summary>
        /// Formats ex.Message, so ex must be non-null. The only call here, from Load, passes the
        /// caught exception.
        /// </summary>
        protected override void OnError(string strMessage, Exception ex)
        {
            LabelErrorMessage.Text = string.Format("Error. Message = {0} Details = {1}", strMessage, ex.Message);
            base.OnError(strMessage, ex);
        }

        public override string Title
        {
            get { return "Form Code"; }
        }

        protected override Privitix.Web.ServiceIncludes ServiceIncludes
        {
            get { return Privitix.Web.ServiceIncludes.Javascript; }
        }
    }
}
