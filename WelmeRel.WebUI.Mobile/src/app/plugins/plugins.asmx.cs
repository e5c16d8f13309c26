/*
 * Serves JavaScript that registers the current user's mobile plugins. ProcessRequest fills
 * _appPlugins from MobilePluginsManager, then writes a header comment and one block per plugin.
 * Each block declares an Angular module, registers the plugin with its application IDs and writes
 * a script tag for the plugin's load.js. If building the map fails, the error is logged and only
 * the header is sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Services;
using Privitix.Functional.Linq;
using NLog;
using Privitix.Web.Script.Plugin;

namespace WelmeRel.WebUI.Mobile.app.plugins
{
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class plugins : Privitix.Web.Services.ServiceFacadeBase, IHttpHandler
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starting empty means a failed lookup makes WritePlugins write nothing.
        /// </summary>
        private Dictionary<string, List<int>> _appPlugins = new Dictionary<string, List<int>>();

        private Privitix.Directory.Session _session;

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/javascript";

            try
            {
                _appPlugins = MobilePluginsManager.FindMobilePlugins(GetSession(0));
            }
            catch (Privitix.Directory.SessionDoesNotExistException)
            {
                // will never happen since we're validating the session in the GetSession method
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Failed to create mobile plugins list from privileges", ex);
            }

            // not in try/catch (task#7278) - we want to get an error if request was valid but we couldn't load the page.
            WriteHeader(context);
            WritePlugins(context);
        }

        private void WritePlugins(HttpContext context)
        {
            // The "v" query value is added to each script URL. With ?v=4.1 the tag loads
            // app/plugins/fleet/load.js?v=4.1, and without it the fixed default is used.
            var version = string.IsNullOrEmpty(context.Request.QueryString["v"])  ? "3.0.0.2583" : context.Request.QueryString["v"];

            foreach (var kvp in _appPlugins)
            {
                context.Response.Write("angular.module('p." + kvp.Key + "', []);\r\n\r\n");

                var privileges = new StringBuilder();
                privileges.Append("[");
                // Builds a JavaScript array literal with commas only between items, so IDs 3 and 7
                // become "[3,7]". Each key starts with one ID, so the array is never empty.
                var currentIndex = 0;
                foreach (var privilege in kvp.Value)
                {
                    privileges.Append(privilege);
                    if (++currentIndex != kvp.Value.Count)
                    {
                        privileges.Append(",");
                    }
                }
                privileges.Append("]");
                // For "fleet" this writes Mobile.PluginManifest.registerPlugin('fleet', null,
                // [3,7]);
                context.Response.Write(@"Mobile.PluginManifest.registerPlugin('" + kvp.Key + @"', null, " + privileges + ");\r\n\r\n");
                // Only the version is URL-encoded; the plugin key goes into the path unchanged.
                var jsText = string.Format(
@"
document.write(
	'<script src=""app/plugins/{0}/load.js?v={1}""></script>'
);

", kvp.Key, HttpUtility.UrlEncode(version));
                context.Response.Write(jsText);
            }
        }

        private void WriteHeader(HttpContext context)
        {
            // string.Format has no arguments here, so the text is written as it stands.
            context.Response.Write(
                string.Format(@"/**
* Copyright WelmeRel AB, Sweden, 2014
* http://vendor.example
*/

"));
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET use a new instance for each request, so
                // _appPlugins never carries over from another request.
                return false;
            }
        }

        protected override int GetSessionID
        {
            // The session ID comes from the session cookie of the current request.
            get { return Privitix.Web.SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
}
