using System;
using System.Linq;
using Privitix.Localization;
using Privitix.Directory;
using System.Web;
using NLog;

namespace Privitix.Web.Application
{
        /// <summary>
        /// Web-side application context whose path helper builds the absolute address of the mobile
        /// version of the site for the current request.
        /// </summary>
        public class WebApplicationContext : ApplicationContext
        {
            public string GetApplicationPath(HttpContext httpContext, WebApplicationType type)
            {
                string appPath = string.Empty;
                var webApp = base.Application as IWebApplication;
                if (null != webApp)
                {
                    // Is there a special setting defined?
                    string fullMobileAppPath = SettingsManager.GetSiteSettings().GetValue("ServerHostnameMobile") as string;
                    if (!string.IsNullOrEmpty(fullMobileAppPath))
                    {
                        // A configured full mobile address wins outright, and only its port is
                        // taken from the request.
                        var uri = new UriBuilder(fullMobileAppPath);

                        // Only add the port number if it is not the default port
                        if (httpContext.Request.Url.Port != 80) uri.Port = httpContext.Request.Url.Port;

                        appPath = uri.Uri.ToString();
                    }
                    else
                    {
                        string hostName = SettingsManager.GetSiteSettings().GetValue("ServerHostname") as string;
                        if (string.IsNullOrEmpty(hostName))
                        {
                            hostName = httpContext.Request.Url.Host;
                        }

                        // Without a full mobile address, the host comes from the ServerHostname
                        // setting or else the request, and the path from the web application's
                        // mobile start path.
                        string mobilePath = webApp.GetApplicationPath(WebApplicationType.Mobile);

                        //Expand any relative path that may be configured in the mobile path, such as ..
                        UriBuilder uri = null;
                        try
                        {
                            uri = new UriBuilder(hostName);
                        }
                        catch (Exception ex)
                        {
                            // A host value that UriBuilder rejects is logged and replaced by the
                            // request host, so a bad setting does not stop the page.
                            m_nlog.ErrorException(string.Format("Hostname from settings is invalide: {0}", hostName), ex);
                            uri = new UriBuilder(httpContext.Request.Url.Host);
                        }

                        // Only add the port number if it is not the default port
                        if (httpContext.Request.Url.Port != 80) uri.Port = httpContext.Request.Url.Port;
                        
                        // Make sure that the mobilestartpath is attached to the app's rootpath
                        string appRootPath = httpContext.Request.ApplicationPath;
                        // VirtualPathUtility.Combine treats a base without a trailing slash as a
                        // file and drops its last segment, so "/app" plus "m" would give "/m"
                        // instead of "/app/m".
                        if (!appRootPath.EndsWith("/"))
                            appRootPath += "/";
                        
                        string mobilefullPath = System.Web.VirtualPathUtility.Combine(appRootPath, mobilePath);
                        uri.Path = mobilefullPath;

                        appPath = uri.Uri.ToString();
                    }
                }
                return appPath.TrimEnd(new char[] { '/' });
            }

            /// <summary>
            /// The session argument is not passed on; the base context always receives null for it.
            /// </summary>
            public WebApplicationContext(Session session, Privitix.Directory.Application application, Locale locale) : base(null, application, locale) { }
            static Logger m_nlog = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Attemps to create a Web context from the SessionCookie, throws a SessionDoesNotExistException if no valid session was found in the sessioncookie
            /// </summary>
            /// <returns>A WebApplicationContext representing the webapplication context found in the session cookie.</returns>
            public static WebApplicationContext Create()
            {
                //Try to authenticate the user by his or hers session cookie
                SessionCookie sessionCookie = SessionCookie.Get(HttpContext.Current);

                // Outside a request there is no client address, so authentication is given an
                // empty string.
                string RequestAddress = (HttpContext.Current == null) ? string.Empty : HttpContext.Current.Request.UserHostAddress;

                int sessionID = sessionCookie.SessionID;
                int applicationId = sessionCookie.ApplicationID;
                
                // Both ids must be positive; a zero or negative value means the cookie held no
                // usable session and the exception is thrown before any authentication call.
                if (sessionID > 0 && applicationId > 0) // 0 indicates invalid cookie data
                {
                    var authenticationManager = new AuthenticationManager();
                    authenticationManager.Authenticate( sessionID, RequestAddress, applicationId);
                } else {
                    throw new SessionDoesNotExistException(string.Format("Session not found. SessionID {0}, ApplicationID {1}, RequestAddress {2}", sessionID, applicationId, RequestAddress));
                }
                // The returned context carries no session, application or locale of its own.
                var appContext = new WebApplicationContext(null, null, null);

                return appContext;
            }

        }

}
