/*
 * Base for report pages. It sets up culture, the application id and the client time offset before
 * a subclass does its own work. OnPreInit tags data access round trips as "report", and
 * InitializeCulture applies the browser's first language. Page_Load stores the appid from the
 * query string in the session cookie and parses the tOffset value. It then calls the
 * ReportPageInit hook, but only if nothing failed earlier. Failures are logged and passed to the
 * abstract OnReportingError, which subclasses use to show them. The user lists are loaded for the
 * application taken from WebContext.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.DAO;
using Privitix.Localization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Reporting;
using Privitix.Directory;
using Privitix.Web;
using NLog;
using Privitix.Web.UI;
using System.Collections.Generic;

using System.Data;

namespace WelmeRel.Reports.Web
{
    public abstract class ReportPage : PageBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Client offset from UTC in hours, which may be fractional; it stays 0 when tOffset is
        /// absent.
        /// </summary>
        private double m_dblClientTimeZoneOffset;
        /// <summary>
        /// Cache for UserSource; it stays null until a load succeeds.
        /// </summary>
        private List<GateUserBag> m_userSource = null;

        /// <summary>
        /// Receives every error this base class reports, so each subclass decides how to show it.
        /// </summary>
        protected abstract void OnReportingError(string strMessage, Exception ex);

        protected override void OnPreInit(System.EventArgs e)
        {
            base.OnPreInit(e);
            DAOFactory.SetRoundTripAttribute("method", "report");
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
            bool bHasError = false;
            SessionCookie sessionCookie = SessionCookie.Get(HttpContext.Current);
            //New connection: ReportControl->ReportPage
            //ReportControl passes the applicationID in querystring when reportpage is opened.
            //Try to get appID from SessionCookie, if not found get it from the querystring and save it in cookie. Then try to get it again from SessionCookie.
            if (sessionCookie.ApplicationID == 0 && Request.QueryString["appid"] != null) 
            {
                sessionCookie.ApplicationID = int.Parse(Request.QueryString["appid"]);
            }
            
            // Without a WebContext the offset parse and ReportPageInit are both skipped.
            if (WebContext == null)
            {
                bHasError = true;
            }

            if (!bHasError && Request.QueryString["tOffset"] != null)
            {
                try
                {
                    string strOffset = Request.QueryString["tOffset"];
					//JavaScript Handle decimal points as dots
                    //In swedish language they are commas, so fix that issue here
					strOffset = strOffset.Replace(',', '.');
                    // After the comma swap, "5,5" becomes "5.5" and parses as 5.5 under invariant
                    // formatting whatever the thread culture is.
                    m_dblClientTimeZoneOffset = double.Parse(strOffset, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo );
                }
                catch (Exception ex)
                {
                    string strMessage = string.Format("Could not parse UTC offset from QueryString Passed by ReportControl. Offset = {0}", Request.QueryString["tOffset"]);
                    m_nlog.WarnException(ex.GetType().FullName, ex);
                    m_nlog.Warn(strMessage);
                    OnReportingError(strMessage, ex);
                    // A bad offset also stops ReportPageInit from running for this request.
                    bHasError = true;
                }
            }
            
            if (!bHasError)
            {
                try
                {
                    // Subclass hook; any exception it throws is logged and sent to
                    // OnReportingError instead of reaching the page.
                    ReportPageInit();                    
                }
                catch (Exception ex)
                {
                    string strMessage = string.Format("Unhandeled Exception in ReportPageInit() Message = {0}", ex.Message);
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(strMessage);
                    OnReportingError(strMessage, ex);
                }
            }
        }

        protected override void InitializeCulture()
        {
            try
            {
                // Both the page and the current thread get the client culture, which affects later
                // formatting and string compares such as the UserSource sort.
                this.UICulture = ClientCulture.Name;
                this.Culture = ClientCulture.Name;

                Thread.CurrentThread.CurrentCulture = ClientCulture;
                Thread.CurrentThread.CurrentUICulture = ClientCulture;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error setting Page Culture");
                // If the client culture cannot be applied, the base page's culture handling is
                // used instead.
                base.InitializeCulture();
            }
        }

        protected virtual void ReportPageInit()
        {
        }

        /// <summary>
        /// Writes the exception message as the whole response and ends it, so no page content
        /// follows.
        /// </summary>
        public override bool OnSessionException(Exception ex)
        {
            base.OnSessionException(ex);
            this.Response.Write(ex.Message);
            this.Response.End();         
            return true;
        
        }


        /// <summary>
        /// Null by default; a subclass overrides it to expose the viewer it renders.
        /// </summary>
        public virtual ReportViewer Viewer
        {
            get
            {
                return null;
            }

        }

        [Obsolete("PrivitixApplication property should always have been set. Use that instead")]
        public int ApplicationId
        {
            get
            {
                return this.PrivitixApplication.ID;
            }
        }



        /// <summary>
        /// Uses the first language the browser sends; if reading or creating it throws, the current
        /// culture is returned unchanged.
        /// </summary>
        protected virtual CultureInfo ClientCulture
        {
            get
            {
                string strCultureInfo = string.Empty;
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;

                try
                {
                    if (this.Request.UserLanguages.Length > 0)
                        strCultureInfo = this.Request.UserLanguages[0];
                    cultureInfo = CultureInfo.CreateSpecificCulture(strCultureInfo);
                }
                catch (Exception)
                {
                }

                return cultureInfo;
            }
        }

        [Obsolete("Use Locale.TimeZone to get local and universal time")]        
        protected virtual TimeSpan LocalTimeOffset
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest whole number, and the rest becomes signed
                // minutes. For example, 5.5 rounds to 6 and leaves -0.5, which is -30 minutes, so
                // TimeSpan(6, -30, 0) gives 5:30; 2.5 rounds to 2 and gives 2:30.
                int intOffsetHours = Convert.ToInt32(m_dblClientTimeZoneOffset);
                double decOffsetMinutes = m_dblClientTimeZoneOffset - intOffsetHours;
                int intOffsetMinutes = Convert.ToInt32(decOffsetMinutes * 60);
                return new TimeSpan(intOffsetHours, intOffsetMinutes, 0);
            }
        }

        /// <summary>
        /// Get list of GateUsers. Same as Users, but returns strongly typed list.
        /// </summary>
        /// <value>The user source.</value>
        public virtual List<GateUserBag> UserSource
        {
            get
            {
                try
                {
                    // Users are loaded and sorted by Name once per page instance; after a failed
                    // load the field stays null, so the next access tries again.
                    if (m_userSource == null)
                    {
                        GateUserReader gateUserReader = new GateUserReader();
                        m_userSource = new List<GateUserBag>(gateUserReader.GetGateUserByApplication(this.PrivitixApplication.ID));
                        // CompareTo uses the current culture, which InitializeCulture set to the
                        // client's culture.
                        m_userSource.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }
                }
                catch (Exception ex)
                {
                    string strMessage = string.Format("Error loading Users. Message = {0}", ex.Message);
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(strMessage);                    
                    OnReportingError(strMessage, ex);
                }

                // Returns null if the load failed.
                return m_userSource;
            }
        }

        /// <summary>
        /// Gets Users for current application in a DataSet
        /// </summary>
        /// <value>The users.</value>        
        [Obsolete("Use UserSource instead")]
        public virtual DataSet Users
        {
            get
            {
                // Loaded again on every access with no caching; it stays null when there is no
                // application or loading throws.
                DataSet ds = null;
                try
                {
                    if (this.PrivitixApplication != null)
                    {
                        GateUserCollection users = new GateUserCollection();
                        users.LoadByApplication(this.PrivitixApplication.ID);
                        ds = users.ToDataSet();
                    }
                }
                catch (Exception ex)
                {
                    string strMessage = string.Format("Error loading Users. Message = {0}", ex.Message);
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(strMessage);
                    OnReportingError(strMessage, ex);
                }
                
                return ds;
            }
        }

        public Privitix.Directory.Session PrivitixSession
        {
            get
            {
                // These properties read WebContext directly, so they need the WebContext that
                // Page_Load checks for.
                return WebContext.Session;
            }
        }

        public Locale PrivitixUserLocale
        {
            get
            {
                return WebContext.Locale;
            }
        }

        protected Privitix.Directory.Application PrivitixApplication
        {
            get
            {
                return WebContext.Application;
            }

        }
    }
}
