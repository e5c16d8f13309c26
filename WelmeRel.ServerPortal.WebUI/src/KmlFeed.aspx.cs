/*
 * Serves KML to Google Earth in two steps, chosen by the method query parameter. A feed request
 * authenticates a user by hash and checks that the user belongs to the view's application. It
 * returns a NetworkLink pointing back to this page with the view ID, an encrypted session ID and
 * method=usersInView, refreshed on the configured interval. Each refresh decrypts the session ID,
 * authenticates it again for the view's application and checks _ReadViews. It then returns one
 * Placemark per user in the view, showing position, age, speed, bearing and marker colour. Query
 * parsing lives in Params, and the refresh interval lives in KmlFeedSettings, which is loaded
 * fresh on each request.
 */
namespace WelmeRel.ServerPortal.WebUI
{
	using System;
	using System.Web;
	using System.Web.UI;
    using Privitix.Directory;
    using Privitix.DAO;
    using Privitix.Web;
    using System.Collections.Generic;
    using Privitix.Localization;
    using System.Text;
    using System.Xml;
    using System.Security.Cryptography;
    using WelmeRel.Online.Directory;
    using System.Globalization;

	public partial class KmlFeed : Page
	{
        #region Events

        /// <summary>
        /// Invalid parameters write nothing but are still timed and logged. Authentication and
        /// session failures end the request without an error body, while any other exception clears
        /// the headers and writes the exception message as HTML.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                m_nlog.Info("KmlFeed Request = {0}", this.Request.Url);
                DateTime start = DateTime.UtcNow;

                // Must be set before m_WriteNetworkLinkFeed runs, because it reads the refresh
                // interval through Settings.
                m_settings = new KmlFeedSettings();
                m_nlog.Debug("KML Settings loaded = {0}", m_settings);
                Params p = new Params(this.Request.QueryString);
                m_nlog.Debug("Parameters parsed = {0}", p);

                if (p.IsValid)
                {
				    Online.Directory.View view = default(Online.Directory.View);
                    Application app = null;
                    Locale loc = null;

                    // Runs before the method is checked, so even an unknown method gets the KML
                    // content type and the feed.kml attachment header.
                    this.InitResponse(Response, "application/vnd.google-earth.kml+xml", "feed", "kml");

                    // Methods are compared in lower case, so usersInView from the generated link
                    // matches the usersinview branch.
                    if (p.Method.ToLower() == "feed")
                    {
                        // First step: the hash from the id parameter is authenticated, and the
                        // session ID it yields is embedded in the link sent back to the client.
                        Session session = this.Login(
                            p.AuthHash,
                            p.ViewID,
                            this.Request.UserHostAddress,
                            out view,
                            out app
                        );
                        this.m_WriteNetworkLinkFeed(this.Response.OutputStream, session.ID, view.ID, HttpContext.Current, string.Format("{0} : {1}", view.Name, app.Name));
                    }
                    else if(p.Method.ToLower() == "usersinview")
                    {
                        // Refresh step: the sessionId written by m_WriteNetworkLinkFeed is
                        // decrypted and checked against the view's application.
                        Session session = this.Authenticate(
                            p.SessionID,
                            p.ViewID,
                            this.Request.UserHostAddress,
                            out view);

                        GateUserReader gateUserReader = new WelmeRel.Online.Directory.GateUserReader();
                        // The view's users pass through the session's user-level filter, keyed on
                        // each user's Id, before any are written.
                        var users = session.FilterUserLevelDataAccess<GateUserBag>(
                            gateUserReader.GetUsersByView(view),
                            user => user.Id
                        );

                        this.m_WriteUsersInView(
                            this.Response.OutputStream,
                            users,
                            string.Format("{0} : {1}",view.Name, session.Application.Name),
                            session.Locale
                        );
                    }
                    else
                    {
                        m_nlog.Error("Unknown KmlFeed Method. Params = {0}", p);
                    }
                }
                // Elapsed time is measured in UTC ticks, and an invalid request is logged here as
                // well.
                TimeSpan timespan = new TimeSpan(DateTime.UtcNow.Ticks - start.Ticks);
                m_nlog.Info("KML Processed in {0} MS",timespan.TotalMilliseconds);
            }
            catch (AuthenticationException ex)
            {
            }
            catch (SessionExpiredException ex)
            {
            }
            catch (SessionDoesNotExistException ex)
            {
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(

                    ex.GetType().ToString(), ex
                );
                m_nlog.Error("Error processing KML Feed Request. Request = {0}", this.Request.RawUrl);
                Response.ClearHeaders();
                Response.ContentType = "text/html";
                Response.Write(ex.Message);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Writes a KML document holding a single NetworkLink named after the view and application.
        /// The client fetches href with httpQuery appended every RefreshIntervalSec seconds, which
        /// brings it back to Page_Load's usersinview branch. Disposing the writers flushes the XML
        /// into the response stream.
        /// </summary>
        private void m_WriteNetworkLinkFeed(System.IO.Stream stream, long lngSessionID, int iViewID, HttpContext context, string strName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            
            using (System.IO.TextWriter sw = new System.IO.StreamWriter(stream))
            {
                using (XmlWriter w = new XmlTextWriter(sw))
                {
                    w.WriteStartDocument();
                    w.WriteStartElement("kml", "http://earth.google.com/kml/2.2");

                    w.WriteAttributeString("xmlns:gx", "http://www.google.com/kml/ext/2.2");
                    w.WriteStartElement("NetworkLink");
                    {
                        w.WriteElementString("name", strName);
                        w.WriteElementString("open", "1");
                        w.WriteStartElement("Link");
                        {
                            string strUrl = context.Request.Url.ToString();

                            strUrl = strUrl.Substring(0, strUrl.IndexOf(".aspx") + 5);

                            w.WriteElementString("href", strUrl);
                            w.WriteElementString("refreshMode", "onInterval");

                            w.WriteElementString("refreshInterval", this.Settings.RefreshIntervalSec.ToString());
                            
                            // The session ID is encrypted with SESSION_ID_SALT, the same salt
                            // Authenticate decrypts with, and escaped for use as a query value.
                            string strHttpQuery = 
                                "view=" + iViewID 
                                + "&sessionId=" + System.Uri.EscapeDataString(new DAOCrypto().EncryptID((int)lngSessionID, SESSION_ID_SALT))
                                + "&method=usersInView";

                            w.WriteElementString("httpQuery",strHttpQuery);                            
                        }
                        w.WriteEndElement(); // Link

                    }
                    w.WriteEndElement(); // NetworkLink
                    
                    w.WriteEndElement();

                    w.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Language module that holds the KML labels.
        /// </summary>
        static readonly String LANG_MOD = "KmlFeed";
        /// <summary>
        /// Holds five label/value pairs in this order: username, position age, timestamp, speed and
        /// bearing. Even indices are labels and odd indices are values. The HTML is written as
        /// element text, so XmlWriter escapes its markup.
        /// </summary>
        static readonly String USER_DESCRIPTION_CDATA_FORMAT =
            "<p>" +
            "<b>{0}:</b> {1}<br>" +
            "<b>{2}:</b> {3}<br>" +
            "<b>{4}:</b> {5}<br>" +
            "<b>{6}:</b> {7}<br>" +
            "<b>{8}:</b> {9}" +
            "</p>"
        ;

        /// <summary>
        /// Writes a KML Document with a NetworkLinkControl naming the link, then one Placemark per
        /// user with an HTML description, an icon style and a Point. An empty users sequence still
        /// gives a well-formed Document with no placemarks.
        /// </summary>
        private void m_WriteUsersInView(System.IO.Stream stream, IEnumerable<GateUserBag> users, string strName, Locale locale)
        {
            using (System.IO.TextWriter sw = new System.IO.StreamWriter(stream))
            {
                using (XmlWriter w = new XmlTextWriter(sw))
                {
                    StringBuilder format = new StringBuilder();
                    w.WriteStartDocument();
                    w.WriteStartElement("kml", "http://earth.google.com/kml/2.2");
                    {
                        w.WriteAttributeString("xmlns:gx", "http://www.google.com/kml/ext/2.2");

                        w.WriteStartElement("Document");
                        {
                            w.WriteStartElement("NetworkLinkControl");
                            w.WriteElementString("linkName", strName);
                            w.WriteEndElement();

                            foreach (var user in users)
                            {                                
                                w.WriteStartElement("Placemark");
                                {
                                    w.WriteElementString("name", user.Name);

                                    w.WriteElementString(
                                        "description",
                                        string.Format(USER_DESCRIPTION_CDATA_FORMAT,
                                            locale.Lang[LANG_MOD].Server["KML_USERNAME"],
                                            user.Username,
                                            locale.Lang[LANG_MOD].Server["KML_POSITION_AGE"],
                                            this.GetPositionAge(user.TrackPoint.UTC),
                                            locale.Lang[LANG_MOD].Server["TimeStamp"],
                                            locale.LocalizeDateTime("FULL_DATE_TIME", user.TrackPoint.UTC),
                                            locale.Lang[LANG_MOD].Server["KML_SPEED"],
                                            locale.LocalizeValue("SIGNAL_SPEED", user.TrackPoint.Velocity.GroundSpeed, typeof(double), new FormatOptions(true)),
                                            locale.Lang[LANG_MOD].Server["KML_BEARING"],
                                            user.TrackPoint.Velocity.Heading
                                        )
                                    );
                                    w.WriteStartElement("Style");
                                    {
                                        w.WriteStartElement("IconStyle");
                                        {
                                            // A MarkerColor attribute tints the icon; without one,
                                            // no color element is written.
                                            AttributeBase attr = user.Attributes.Find(
                                                delegate(AttributeBase ab)
                                                {
                                                    return ab.Name == "MarkerColor";
                                                }
                                            );
                                            if (attr != null)
                                            {
                                                w.WriteElementString("color", CreateGoogleRGB(255, attr.ValueToObject.ToString()));
                                            }
                                            w.WriteElementString(
                                                "Scale",
                                                "0.7"
                                            );

                                            w.WriteStartElement("Icon");
                                            {
                                                w.WriteElementString(
                                                    "href",
                                                    "http://maps.google.com/mapfiles/kml/paddle/wht-blank.png"
                                                );
                                            }
                                            w.WriteEndElement();
                                        }
                                        w.WriteEndElement();
                                    }
                                    w.WriteEndElement();

                                    w.WriteStartElement("Point");
                                    {
                                        // Uses CoordinateNumberFormat so N prints six decimals
                                        // with a dot and no grouping, whatever the server culture
                                        // is.
                                        w.WriteElementString(
                                            "coordinates",
                                            string.Format(
                                                this.CoordinateNumberFormat,
                                                "{0:N},{1:N},{2:N}",
                                                user.TrackPoint.Position.Longitude, //The order is lon, lat, accordning to Google.
                                                user.TrackPoint.Position.Latitude,
                                                user.TrackPoint.Position.Altitude
                                            )
                                        );
                                    }
                                    w.WriteEndElement();
                                }
                                w.WriteEndElement();
                            }
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Built once per page instance, with six decimal digits, a dot separator and no group
        /// separator set on a new culture. With {0:N}, 12.3456789 becomes 12.345679 and 1234.5
        /// becomes 1234.500000.
        /// </summary>
        protected IFormatProvider CoordinateNumberFormat
        {
            get 
            {
                if (m_format == null)
                {
                    m_format = new CultureInfo("");
                    m_format.NumberFormat.NumberDecimalDigits = 6;
                    m_format.NumberFormat.NumberDecimalSeparator = ".";
                    m_format.NumberFormat.NumberGroupSeparator = "";
                }
                return m_format; 
            }
        }

        private CultureInfo m_format;

        /// <summary>
        /// Returns a KML colour in aabbggrr order: the alpha in hex, then the RGB value with its
        /// byte pairs reversed. For 255 and 1A2B3C this gives FF + 3C2B1A = FF3C2B1A. Any value
        /// that is not exactly six characters long falls back to FFFFFF.
        /// </summary>
        private static string CreateGoogleRGB(int iAlpha, string strHEX)
        {
            const string DEFAULT = "FFFFFF";
            string strHEXAsBGR = DEFAULT;
            if (!string.IsNullOrEmpty(strHEX) && strHEX.Length == 6)
            {
                //The HEX value in DB is RGB and Google uses BGR. Reverse to get BGR.
                strHEXAsBGR = strHEX.Substring(4, 2) + strHEX.Substring(2, 2) + strHEX.Substring(0, 2);
            }
            return iAlpha.ToString("X") + strHEXAsBGR;
        }

        private KmlFeedSettings m_settings = null;
        private KmlFeedSettings Settings
        {
            get { return m_settings; }
        }

        /// <summary>
        /// Age is the current UTC time minus the position time, in ticks, shown unpadded as days
        /// hours:minutes:seconds. For example, 1 day 2 h 3 min 4 s gives 1 2:3:4. The caller passes
        /// the track point's UTC time so it matches DateTime.UtcNow.
        /// </summary>
        private string GetPositionAge(DateTime dtPosition)
        {
            TimeSpan duration = new TimeSpan(DateTime.UtcNow.Ticks - dtPosition.Ticks);
            return string.Format("{0} {1}:{2}:{3}", duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
        }

		/// <summary>
		/// Clears buffered output before setting the MIME type. The attachment header is added only
		/// when both name and extension are non-empty; for example, feed and kml give
		/// filename=feed.kml.
		/// </summary>
		private void InitResponse(System.Web.HttpResponse response, string mimeType, string strFileName, string extension)
		{
			response.Clear();

			response.ContentType = mimeType;
			
			if(!string.IsNullOrEmpty(strFileName) && !string.IsNullOrEmpty(extension))
			{
                response.AppendHeader("Content-Disposition", string.Format("attachment; filename={0}.{1}", strFileName, extension));
            }
		}
		#endregion
        /// <summary>
        /// Salt shared by the encryption in m_WriteNetworkLinkFeed and the decryption in
        /// Authenticate; both must use the same bytes for a session ID to round-trip.
        /// </summary>
        private static byte[] SESSION_ID_SALT = new Guid("00000000-0000-0000-0000-000000000000").ToByteArray();
        #region Protected Methods

        /// <summary>
        /// Turns the encrypted sessionId back into a session. Decrypted values of zero or below
        /// raise SessionDoesNotExistException, and a missing view raises NotFoundException. The
        /// session must then authenticate for the view's application with the caller's IP and hold
        /// _ReadViews for this view.
        /// </summary>
        protected Session Authenticate(string encryptedSessionID, int iViewID, string strIP, out WelmeRel.Online.Directory.View view)
        {
            int iSessionID = new DAOCrypto().DecryptID(
                encryptedSessionID,
                SESSION_ID_SALT
            );

            if (iSessionID <= 0)
            {
                throw new SessionDoesNotExistException("Invalid SessionID");
            }
            var reader = new Online.Directory.ViewReader();
            List<Online.Directory.View> views = new List<Online.Directory.View>(
                reader.GetByID(new int[] { iViewID })
            );
            if (views.Count == 0)
            {
                throw new NotFoundException(string.Format("View ID = {0} was not found", iViewID));
            }

            view = views[0];

            AuthenticationManager authenticationManager = new AuthenticationManager();
			Session session = authenticationManager.Authenticate(iSessionID, strIP,  view.ApplicationID);
            session.AssertApplicationPrivilege("_ReadViews", view.ID);
            return session;
		}
       
        /// <summary>
        /// Authenticates by hash and caller IP, then loads the view and its application. It throws
        /// AuthenticationException when the session's user is not a member of that application.
        /// Both out values are set only when the method returns normally.
        /// </summary>
        protected Session Login(
            string strHash,
            int iViewID,
            string strIP,
            out Online.Directory.View view,
            out Application application
            )
        {            
            AuthenticationManager authenticationManager = new AuthenticationManager();
            Session session = authenticationManager.Authenticate(
                strHash,
                strIP
            );

            Online.Directory.ViewReader reader = new Online.Directory.ViewReader();
            List<Online.Directory.View> views = new List<Online.Directory.View>(
                reader.GetByID(new int[] { iViewID })
            );
            if (views.Count == 0)
            {
                throw new NotFoundException(string.Format("View ID = {0} was not found", iViewID));
            }
            view = views[0];
            application = (Application)BOItem.CreateBoItem("applications", "application_id", view.ApplicationID);
            if (!application.IsInApplication(session.UserID))
            {
                throw new AuthenticationException("You are not in the specified application", AuthenticationException.PredefinedLangKeys.EX_AUTHENTICATIONEXCEPTION_NOTINAPP);
            }
            return session;
        }
        #endregion

        #region Instance variables     
		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        #endregion
    }

    #region Structs & Embedded classes

    /// <summary>
    /// Reads the KmlFeed query parameters by lower-cased key and ignores unknown keys; absent keys
    /// leave the view at 0 and the strings empty.
    /// </summary>
    internal struct Params
    {
        #region Constructors
        internal Params(System.Collections.Specialized.NameValueCollection nvc)
        {
            m_iViewID = 0;
            m_strAuthHash = string.Empty;
            m_strSessionID = string.Empty;
            m_strMethod = string.Empty;

            foreach (string key in nvc.AllKeys)
            {
                switch (key.ToLower())
                {
                    case "view":
                        // A non-numeric or repeated view value fails to parse and leaves 0, which
                        // IsValid rejects. A NameValueCollection joins repeated values with
                        // commas, for example 3,4.
                        if (!Int32.TryParse(nvc[key], out m_iViewID))
                        {
                            m_iViewID = 0;
                        }
                        break;
                    case "id":
                        m_strAuthHash = nvc[key];
                        break;
                    case "sessionid":
                        m_strSessionID = System.Uri.UnescapeDataString(nvc[key]);
                        break;
                    case "method":
                        m_strMethod = nvc[key];
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Internal properties
        /// <summary>
        /// Valid when either an auth hash or a session ID is present and the view is non-zero. The
        /// method is not checked here, so an unknown method reaches Page_Load's error log.
        /// </summary>
        internal bool IsValid
        {
            get { return (!string.IsNullOrEmpty(m_strAuthHash) || !string.IsNullOrEmpty(m_strSessionID)) && m_iViewID != 0; }
        }

        internal string AuthHash
        {
            get { return m_strAuthHash; }
        }

        internal string SessionID
        {
            get { return m_strSessionID; }
        }

        internal int ViewID
        {
            get { return m_iViewID; }
        }

        internal string Method
        {
            get { return m_strMethod; }
        }
        #endregion

        #region overloads
        /// <summary>
        /// Leaves the session ID out of the logged text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Hash: {0}, View:{1}, Method: {2}",m_strAuthHash, m_iViewID, m_strMethod);
        }
        #endregion

        #region Fields
        private int m_iViewID;
        private string m_strAuthHash;
        private string m_strMethod;
        private string m_strSessionID;
        #endregion
    }

    /// <summary>
    /// The refresh interval defaults to 20 seconds and is replaced by the KML_FEED_UPDATE_INTERVAL
    /// site setting when that setting is non-null. The cast unboxes, so a setting stored as
    /// anything other than an int throws InvalidCastException.
    /// </summary>
    internal class KmlFeedSettings
    {
        #region Constructors
        internal KmlFeedSettings()
        {
            this.m_iRefreshIntervalSec = 20;
            SiteSettings settings = SettingsManager.GetSiteSettings();

            object val = settings.GetValue("KML_FEED_UPDATE_INTERVAL");
            if (val != null)
                m_iRefreshIntervalSec = (int)val;
        }
        #endregion

        #region Internal Properties
        internal int RefreshIntervalSec { get { return m_iRefreshIntervalSec; } }
        #endregion

        #region Overloads
        public override string ToString()
        {
            return string.Format("Update Interval = {0}",m_iRefreshIntervalSec);
        }


        #endregion

        #region Fields
        private int m_iRefreshIntervalSec;
        #endregion

    }
    #endregion
}
