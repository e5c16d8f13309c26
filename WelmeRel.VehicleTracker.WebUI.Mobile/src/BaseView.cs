/*
 * Shared base for the mobile tracker pages. It reads the session, application and authentication
 * values from the query string, and it obtains an application context on first use through
 * OnRequestContext. It also builds the header bar with back and reload links. Subclasses switch
 * these parts on by overriding Updateable, BackPage and NavigationPlaceHolder, then call Page_Load
 * here to insert the controls. Links between pages carry the encrypted session id in "s" and the
 * application id in "a": BuildNavigateToURL adds them, and SessionID and ApplicationID read them
 * back. Query strings are edited by parsing them into a dictionary and rebuilding them with
 * m_BuildQueryString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.VehicleTracker.Presentation.Mobile;
using Privitix.MVP;
using Privitix.Web.UI.Mobile;
using Privitix.Localization;
using Privitix.Configuration;
using Privitix.Geo.Geocoding;
using WelmeRel.Online;
using WelmeRel.Online.Event;
using Privitix.Geo;
using Privitix.Directory;
using System.Threading;

namespace WelmeRel.VehicleTracker.WebUI.Mobile
{
    public abstract class BaseView : Privitix.Web.UI.Mobile.Page, IBaseView
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Module key for looking up localized strings, such as the captions of the navigation
        /// links.
        /// </summary>
        protected static readonly string LANG_MODULE = "VehicleTracker";
        /// <summary>
        /// Cached context; it stays null until an OnRequestContext handler returns one.
        /// </summary>
        Privitix.ApplicationContext m_Context = null;

        public abstract event EventHandler OnInitView;

        public abstract string Name
        {
            get;
        }
     
        /// <summary>
		/// The OnRequestContext event is a special event and it is only fired
		/// if the WebContext is not defined.
		/// </summary>
		public event RequestContextHandler OnRequestContext;
     
        protected BaseView()
        {
           
        }

        /// <summary>
        /// The pages shown override this and call it after creating their presenter, so the common
        /// controls are inserted before OnInitView is raised.
        /// </summary>
        protected virtual void Page_Load(object sender, EventArgs e)
        {
            InsertCommonControls();
        }

        protected virtual void InsertCommonControls()
        {
            if (Updateable)
            {
                // Add a meta tag to the header to prevent caching of pages
                // Only add this if the page should be refreshable to ensure that the user see the
                // content only after a refresh. 
                Literal control = new Literal();
                control.Text = "<meta http-equiv=\"Cache-Control\" content=\"no-cache\"/>";
                // Header is null unless the page markup has a server-side head, so a page that
                // returns true for Updateable needs one.
                Header.Controls.Add(control);
            }

            // Insert navigation links on non auth pages
            if (NavigationPlaceHolder != null)
            {
                string strBack = String.Empty;
                string strReload = String.Empty;
                string Back = Locale.Lang[LANG_MODULE].Server["MOBILE_LINK_GOBACK"];
                string Reload = Locale.Lang[LANG_MODULE].Server["MOBILE_LINK_RELOAD"];

                if (BackPage != null)
                { 
                    // The back link carries the current query string, which starts with '?', so
                    // the target page receives the same s, a and other parameters. The whole URL
                    // is attribute-encoded for the href.
                    strBack = String.Format("<a href=\"{0}\" style=\"color:#ffffff; \">{1}</a>", HttpUtility.HtmlAttributeEncode(BackPage + Request.Url.Query), Back);
                }

                if (Updateable)
                {
                    // RawUrl points back at the exact current path and query, so reloading repeats
                    // the same request.
                    strReload = String.Format("<a href=\"{0}\" style=\"color:#ffffff; \">{1}</a>", HttpUtility.HtmlAttributeEncode(Request.RawUrl), Reload);
                }

                LiteralControl labelHeader = new LiteralControl();
                // There are three layouts: reload link with the time, back link only, or back
                // link, time and reload link. When neither link applies, the literal stays empty
                // but is still added.
                if (Updateable && BackPage == null)
                {
                    labelHeader.Text = String.Format("<table style=\"width:{0}px\"><tr><td style=\"text-align:left; background-color:#466f93; padding:2px; margin:0px; \">{1}</td><td style=\"text-align:right;background-color:#466f93; padding:2px; margin:0px; color:#ffffff\">{2}</td></tr></table>",
                        PageWidth, strReload, FormatDate(DateTime.UtcNow));
                }
                else if (BackPage != null && !Updateable )
                {
                    labelHeader.Text = String.Format("<table style=\"width:{0}px\"><tr><td style=\"text-align:left;background-color:#466f93; padding:2px; margin:0px;\">{1}</td></tr></table>",
                        PageWidth, strBack);
                }
                else if (BackPage != null && Updateable)
                {
                    labelHeader.Text = String.Format("<table style=\"width:{0}px\"><tr><td style=\"text-align:left;background-color:#466f93; padding:2px; margin:0px;\">{1}</td><td style=\"text-align:center;background-color:#466f93; padding:2px; margin:0px; color:#ffffff\">{2}</td><td style=\"text-align:right;background-color:#466f93; padding:2px; margin:0px;\">{3}</td></tr></table>",
                        PageWidth, strBack, FormatDate(DateTime.UtcNow), strReload);
                }

                NavigationPlaceHolder.Controls.Add(labelHeader);
            }
        }


        #region IBaseView Members
        public virtual void DisplayError(string strError)
        {
        }

        /// <summary>
        /// Override to return the page URL for the back link; null means no back link.
        /// </summary>
        protected virtual string BackPage
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Container that receives the navigation bar; null skips the whole bar.
        /// </summary>
        protected virtual Control NavigationPlaceHolder
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// True adds the no-cache meta tag, the reload link and the current time to the header.
        /// </summary>
        protected virtual bool Updateable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed pixel width of the header table.
        /// </summary>
        public int PageWidth
        {
            get
            {
                return 240;
            }
        }

        public string AuthenticationHash
        {
            get
            {
                string strAuthHash = string.Empty;

                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["h"]))
                {
                    strAuthHash = HttpContext.Current.Request.QueryString["h"];
                    // Spaces are turned back into '+' because a raw '+' in a query string decodes
                    // as a space, which would alter the hash.
                    strAuthHash = strAuthHash.Replace(' ', '+');
                }
                else if (!(Page is index))
                {
                    // A missing hash is only logged, and only on pages other than index; the empty
                    // string is returned.
                    m_nlog.Info("Try to access mobile page without being authenticated");
                }

                return strAuthHash;
            }
        }

        public override Privitix.ApplicationContext ApplicationContext
        {
            get
            {
                // The context is requested on first access. If no handler is attached or the
                // handler returns null, the next access asks again.
                if (m_Context == null)
                {
                    if (OnRequestContext != null)
                    { 
                        m_Context = OnRequestContext(this, EventArgs.Empty);
                    }
                }
                return m_Context;
            }
        }

        public virtual int SessionID
        {
            get
            {
                // 0 is returned when "s" is missing or empty, and also when decryption or
                // conversion fails; failures are logged with the raw value.
                int iSessionID = 0;
                try
                {
                    if (!string.IsNullOrEmpty(Request.QueryString["s"]))
                    {
                        string strEncryptedSessionID = Request.QueryString["s"];

                        // Decoding issue that the +-singn might have been intefered by the decoding.
                        strEncryptedSessionID = strEncryptedSessionID.Replace(' ', '+');

                        // The value is AES-decrypted with the system key and must give a decimal
                        // integer text, the form that EncryptSessionID produces.
                        iSessionID = Convert.ToInt32(Privitix.Crypto.AESCrypto.Decrypt(strEncryptedSessionID, Privitix.Directory.CryptoHelper.GetSystemAESKey()));
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Error getting session id from querystring. qs = {0}", Request.QueryString["s"]);
                }

                return iSessionID;
            }
        }

        public virtual int ApplicationID
        {
            get
            {
                // Convert.ToInt32 gives 0 when "a" is absent and throws for non-numeric text.
                return Convert.ToInt32(Request.QueryString["a"]);
            }
        }

        /// <summary>
        /// SessionIdentifier is used only to keep track of the sessions.
        /// </summary>
        public string SessionIdentifier
        {
            get
            {
                // The value is the client's host address, so all requests from one address share
                // it.
                return Request.UserHostAddress;
            }
        }

        /// <summary>
        /// Change the current mobile view and passes along the key values pairs as querystring parameters.
        /// If no parameters should be passed along just pass null.
        /// </summary>
        /// <param name="strName">The name of the view.</param>
        /// <param name="param">Parameters to pass along as querystring.</param>
        public void ChangeView(string strName, Dictionary<string, string> param)
        {
            try
            {
                // Matching ignores case: the name is lowered with the invariant culture before it
                // is compared with the four known views.
                strName = strName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                m_nlog.Info("Change MobileVT View to: {0}", strName);

                if ( strName == "login")
                {
                    // Passing false sets the redirect without ending the request, so the calling
                    // page keeps processing after ChangeView returns.
                    Response.Redirect("index.aspx" + m_BuildQueryString(param), false);
                }
                else if (strName == "summary")
                {
                   Response.Redirect("summary.aspx" + m_BuildQueryString(param), false);
                }
                else if (strName == "map")
                {
                   Response.Redirect("map.aspx" + m_BuildQueryString(param), false);
                }
                else if (strName == "users")
                {
                   Response.Redirect("users.aspx" + m_BuildQueryString(param), false);
                }
                else
                {
                    // An unknown name causes no redirect, and the current page renders as usual.
                    m_nlog.Warn("Changed to unknown mobile view: {0}", strName);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        #endregion IBaseView Members

        protected string EncryptSessionID(int iSessionID)
        {
            // Produces the encrypted form that SessionID decrypts. It must be URL-encoded before
            // it goes into a query string, as BuildNavigateToURL does.
            return Privitix.Crypto.AESCrypto.Encrypt(iSessionID.ToString(), Privitix.Directory.CryptoHelper.GetSystemAESKey());
        }
      
        protected virtual string AddQuerystringParam(string strQuerystring, string strKey, string strValue)
        {
            // The query is parsed into decoded name/value pairs and rebuilt with
            // m_BuildQueryString. An existing key is overwritten, and a new key is added. Example:
            // a query with u=7 and z=12, given key "z" and value "13", yields u=7 and z=13.
            NameValueCollection values = HttpUtility.ParseQueryString(strQuerystring);
            Dictionary<string, string> qsParams = new Dictionary<string, string>();
            foreach (string key in values.AllKeys)
            {
                qsParams[key] = values[key];
            }

            qsParams[strKey] = strValue;
            return m_BuildQueryString(qsParams);
        }

        protected virtual string RemoveQuerystringParameter(string strQuerystring, string strQSKey)
        {
            // Same round trip as AddQuerystringParam, but strQSKey is dropped. Removing the only
            // key yields an empty string with no '?'.
            NameValueCollection values = HttpUtility.ParseQueryString(strQuerystring);
            Dictionary<string, string> qsParams = new Dictionary<string, string>();
            foreach (string key in values.AllKeys)
            {
                if (key != strQSKey)
                {
                    qsParams[key] = values[key];
                }
            }

            return m_BuildQueryString(qsParams);
        }



        protected string BuildNavigateToURL(string strPageName, IDictionary<string, string> qs)
        {
            Dictionary<string, string> strQs = new Dictionary<string, string>();
            // Every URL built here carries the encrypted, URL-encoded session id and the
            // application id, so it needs a non-null ApplicationContext. Entries in qs are copied
            // in afterwards and replace s or a if they use those keys.
            strQs.Add("s", Privitix.Web.Url.UrlEncode(EncryptSessionID(ApplicationContext.Session.ID)));
            strQs.Add("a", ApplicationContext.Application.ID.ToString());
            if (qs != null)
            {
                foreach (string s in qs.Keys)
                {
                    strQs[s] = qs[s];
                }
            }

            // Example: "users.aspx" with v=5 gives "users.aspx?" followed by the s, a and v pairs
            // joined with '&'.
            return String.Format("{0}{1}", strPageName, m_BuildQueryString(strQs));
        }

        private string m_BuildQueryString(IDictionary<string, string> param)
        {
            // Null or empty input yields an empty string, so callers get a bare page name with no
            // trailing '?'.
            if (param == null || param.Count == 0) return string.Empty;

            StringBuilder sb = new StringBuilder("?");
            foreach (KeyValuePair<string, string> kvp in param)
            {
                // Keys and values are written exactly as given, without encoding.
                sb.AppendFormat("{0}={1}&", kvp.Key, kvp.Value);
            }
            // Drops the trailing '&'. For example, {s=x, a=3} builds "?s=x&a=3&", which becomes
            // "?s=x&a=3".
            sb.Length = sb.Length - 1;

            return sb.ToString();
        }
     
        /// <summary>
        /// Retrieves the address from a position. If request for address fails a false will be returned.
        /// </summary>
        /// <param name="pos">The position to reverse geocode.</param>
        /// <param name="strAddress">Contains the address for the given position, if succeeds.</param>
        /// <returns>A bool inidcating if the request succeeded or not.</returns>
        protected virtual bool Address(Privitix.Geo.Position pos, out string strAddress)
        {
            bool bRetVal = false;
            strAddress = null;
            try
            {
                // Without a context no geocoder can be chosen, so the method returns false.
                if (ApplicationContext != null)
                {
                    GeocoderFactory gFac = new GeocoderFactory();
                    // The geocoder is chosen per application; if none is returned, the result is
                    // also false.
                    Geocoder geo = gFac.GetGeocoderByApplicationId(ApplicationContext.Application.ID);
                    if (geo != null)
                    {
                        List<Privitix.Geo.Position> pos_list = new List<Privitix.Geo.Position>(new Privitix.Geo.Position[] { pos });
                        List<Privitix.Geo.Location> locations = geo.ReverseGeocode(pos_list).Locations;
                        if (locations.Count > 0)
                        {
                            bRetVal = true;
                            // Only the first location in the reverse-geocoding result is used.
                            strAddress = locations[0].FormattedResult;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged and ends in a false result with a null address.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not reverse geocode position = {0}. Message = {1}", pos, ex.Message);
            }
            return bRetVal;
        }

        /// <summary>
        /// Formats a UTC date to a human readable string that takes into account what time zone the user is in.
        /// If the date is UtcNow, time only will be shown; otherwise, date will be shown along with time, but seconds will be left out.
        /// </summary>
        /// <param name="dtUTC">Date time property that should be expected to be in UTC time zone.</param>
        /// <returns>A human readable string in local time zone. Result will depend on culture.</returns>
        protected virtual string FormatDate(DateTime dtUTC)
        {
            string strRetVal = string.Empty;
            // DateTime.MinValue, the default of an unset time, gives an empty string.
            if(dtUTC > DateTime.MinValue)
            {
                DateTime dtLocal = Locale.TimeZone.ToLocalTime(dtUTC);
                // The day test compares UTC dates while the text is in local time. So which format
                // appears depends on the UTC day, not on the user's local day.
                if (dtUTC.Date == DateTime.UtcNow.Date)
                {
                    // Example output: "09:05:03".
                    strRetVal = string.Format("{0:00}:{1:00}:{2:00}", dtLocal.Hour, dtLocal.Minute, dtLocal.Second);
                }
                else
                {
                    strRetVal = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}", dtLocal.Year, dtLocal.Month, dtLocal.Day, dtLocal.Hour, dtLocal.Minute);
                }
            }

            return strRetVal;

        }

        private Locale m_locale;
        protected virtual Locale Locale
        {
            get
            {
                // Resolved once per page. It uses the WebContext's locale when a WebContext
                // exists; otherwise it builds a locale from the languages path and logs a warning.
                if (m_locale == null)
                {
                    if (WebContext != null)
                    {
                        m_locale = WebContext.Locale;
                    }
                    else
                    {
                        m_locale = LocaleFactory.CreateLocale(LocalizationResourcePath);
                        m_nlog.Warn("Default back to Site locale = {0}", m_locale);
                    }
                }
                return m_locale;
            }
        }

        public string LocalizationResourcePath
        {
            get
            {
                return ServerConfiguration.LanguagesAbsolutePath;
            }
        }
    }
}
