/*
 * Serves generated JavaScript for client-side scripting as an HTTP handler. ProcessRequest reads
 * parameters from a GET query string or a POST JSON body, resolves a method name, and calls the
 * public method of that name on this handler by reflection, passing the parsed RequestInfo. Each
 * exposed method first checks the application session through a lazily created facade. It then
 * writes either a web-worker wrapper around a script plus its library files, or all worker library
 * files joined together, as text/javascript. The request context and the facade live in instance
 * fields, so each request needs its own handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;
using NLog;
using Jayrock.Json.Conversion;
using Jayrock.Json;
using System.Reflection;
using System.Web.Services;
using WelmeRel.Online.Notification.Script;


namespace WelmeRel.Directory.Service
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class ScriptExposer : IHttpHandler
    {
        /* Field(s) */

        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created on first use of Facade and kept for the life of this handler instance, which
        /// serves one request.
        /// </summary>
        private ScriptExposerFacade m_facade = null;
        private HttpContext m_context = null;

        /* Property(ies) */

        protected ScriptExposerFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new ScriptExposerFacade();
                }
                return m_facade;
            }
        }

        /* Method(s) */

        public void ProcessRequest(HttpContext context)
        {
            // The exposed methods take only a RequestInfo, so they and GetRequestParameters reach
            // the request and response through this field.
            m_context = context;
            try
            {
                RequestInfo requestInfo;
                // Any parse failure, including a missing or non-numeric appid or a malformed body,
                // becomes the same ArgumentException, so callers see one error whatever went
                // wrong.
                try
                {
                    requestInfo = GetRequestParameters();
                }
                catch (Exception)
                {
                    throw new ArgumentException("Missing or invalid appid");
                }

                MethodInfo m;
                // Without an explicit method parameter, the name comes from the path after the
                // handler. For PathInfo "/ExposeScriptingAPI.js", removing slashes gives
                // "ExposeScriptingAPI.js". The dot sits at index 19 of PathInfo, so Substring(0,
                // 18) yields "ExposeScriptingAPI"; the minus one accounts for the single leading
                // slash already removed.
                if (String.IsNullOrEmpty(requestInfo.MethodName))
                {
                    requestInfo.MethodName = context.Request.PathInfo.Replace("/", String.Empty);
                    int iExt = context.Request.PathInfo.LastIndexOf('.');
                    if (iExt > 0)
                    {
                        requestInfo.MethodName = requestInfo.MethodName.Substring(0, iExt - 1);
                    }
                }
                // Lookup is by exact, case-sensitive public name on the runtime type. The target
                // must take one RequestInfo or Invoke throws, and exceptions raised inside it
                // arrive wrapped in TargetInvocationException.
                m = this.GetType().GetMethod(requestInfo.MethodName);
                if (m == null)
                {
                    throw new TargetException("Missing or invalid method name");
                }
                m.Invoke(this, new object[] { requestInfo });

            }
            catch (Exception ex)
            {
                // The exception is logged, then rethrown with a bare throw so its stack trace is
                // kept on the way out to ASP.NET.
                m_nlog.Error("Error in Notifier Script handler.");
                m_nlog.ErrorException(ex.GetType().FullName, ex);                
                throw;
            }
        }

        /// <summary>
        /// Fills a RequestInfo from the GET query keys appid, method, nid, sem, script and libs, or
        /// from a POST JSON body with method at the top level and the rest under params. appid is
        /// required in both forms and the other keys are optional. Any other verb returns a default
        /// RequestInfo whose method name and IncludedFiles are null.
        /// </summary>
        protected RequestInfo GetRequestParameters()
        {
            RequestInfo requestInfo = new RequestInfo();
            if (m_context.Request.RequestType == "GET")
            {
                requestInfo.ApplicationID = Int32.Parse(m_context.Request.QueryString["appid"]);
                requestInfo.MethodName = m_context.Request.QueryString["method"];
                if (m_context.Request.QueryString["nid"] != null)
                {
                    requestInfo.NotifierID = Int32.Parse(m_context.Request.QueryString["nid"]);
                }
                if (m_context.Request.QueryString["sem"] != null)
                {
                    // sem carries the enum's numeric value; for example, sem=1 becomes
                    // (ScriptExecutionMode)1.
                    requestInfo.ScriptExecutionMode = (ScriptExecutionMode)Int32.Parse(m_context.Request.QueryString["sem"]);
                }
                if (m_context.Request.QueryString["script"] != null)
                {
                    requestInfo.Script = m_context.Request.QueryString["script"].ToString();
                }
                requestInfo.IncludedFiles = new List<string>();
                if (m_context.Request.QueryString["libs"] != null)
                {
                    string IncludedFilesString = m_context.Request.QueryString["libs"].ToString();
                    // libs is a semicolon-separated list with empty entries dropped, so
                    // "a.js;;b.js;" gives a.js and b.js.
                    requestInfo.IncludedFiles.AddRange(IncludedFilesString.Split(new [] { ";" }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            else if (m_context.Request.RequestType == "POST")
            {
                using (StreamReader reader = new StreamReader(m_context.Request.InputStream))
                {
                    string jsonRequest = reader.ReadToEnd();
                    // The body must be a JSON object such as
                    // {"method":"ExposeNotifierScriptForDebug","params":{"appid":5,"script":"..."}}.
                    // Any other shape fails here and surfaces as the appid ArgumentException.
                    JsonObject dict = (JsonObject)JsonConvert.Import(jsonRequest);
                    requestInfo.MethodName = dict["method"].ToString();

                    JsonObject paramDict = (JsonObject)dict["params"];
                    requestInfo.ApplicationID = Convert.ToInt32(paramDict["appid"]);
                    if (paramDict["nid"] != null)
                    {
                        requestInfo.NotifierID = Convert.ToInt32(paramDict["nid"]);
                    }
                    if (paramDict["sem"] != null)
                    {
                        requestInfo.ScriptExecutionMode = (ScriptExecutionMode)Convert.ToInt32(paramDict["sem"]);
                    }
                    if (paramDict["script"] != null)
                    {
                        requestInfo.Script = paramDict["script"].ToString();
                    }
                    requestInfo.IncludedFiles = new List<string>();
                    if (paramDict["libs"] != null)
                    {
                        string IncludedFilesString = paramDict["libs"].ToString();
                        requestInfo.IncludedFiles.AddRange(IncludedFilesString.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
                    }                    
                }
            }
            return requestInfo;
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler for each request, which the
        /// per-request fields m_context and m_facade depend on.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        // Notifier script scenario. Used when running a script notfier. Works like exposing a web service.
        public void ExposeNotifierScript(RequestInfo requestInfo)
        {
            // Verify validity.
            Facade.GetSession(requestInfo.ApplicationID);

            // The session returned by the check above is discarded. From here on only the
            // notifier's stored script and include list are used.
            ScriptNotifier scriptNotifier = new ScriptNotifier();
            scriptNotifier.LoadByID(requestInfo.NotifierID);

            string strFull = scriptNotifier.Script;

            // The notifier script is placed inside the worker's onmessage handler, so it runs once
            // per message with _inputParameters set from the message data. Anything it throws goes
            // to Core._postFailure before Core._signalEnded runs. Core itself comes from the
            // library files appended below.
            string WEB_WORKERS_CODE = "/** \n" +
                " * Copyright Example Vendor, Sweden, 2014 \n" +
                " * http://www.vendor.example \n" +
                " *  \n" +
                " * Web worker methods wrapping the client side scripting. Generated by /Services/Directory/ScriptExposer.ashx \n" +
                " *  \n" +
                " */  \n" +
                "var bGroupAPIMethods = false; \n" +
                "var _inputParameters = null; \n" +
                "onmessage = function(context) { \n" +
                    "    " + "Core._signalStarted(); \n" +
                    "    " + "_inputParameters = context.data; \n" +
                    "    " + "try { \n" +
                        "        " + strFull + " \n" +
                    "    " + "} catch (exception) { \n" +
                    "    " + "    " + "Core._postFailure(exception); \n" +
                    "    " + "} \n" +
                    "    " + "Core._signalEnded(); \n" +
                "} \n";


            // core.js always comes first, followed by the notifier's include names in listed
            // order. Names with no matching file in the worker directory are skipped, and a name
            // listed twice is appended twice.
            List<string> includeFilesList = new List<string>(new[] { "core.js" });

            string onlineScriptsPath = Path.Combine(m_GetOnlineScriptsDir(), "WelmeRel.VehicleTracker", "scripting", "api", "worker");
            foreach (string fileName in scriptNotifier.IncludeFiles)
            {
                if (File.Exists(Path.Combine(onlineScriptsPath, fileName)))
                {
                    includeFilesList.Add(fileName);
                }
            }

            foreach (string includeFileName in includeFilesList)
            {
                WEB_WORKERS_CODE += File.ReadAllText(Path.Combine(onlineScriptsPath, includeFileName)) + Environment.NewLine;
            }

            m_context.Response.ContentType = "text/javascript";
            m_context.Response.Write(WEB_WORKERS_CODE);
        }

        public void ExposeNotifierScriptForDebug(RequestInfo requestInfo)
        {
            // Verify validity.
            Facade.GetSession(requestInfo.ApplicationID);
            
            // Takes the script text from the request instead of a stored notifier, so no notifier
            // ID is read.
            string strFull = requestInfo.Script;

            string WEB_WORKERS_CODE = "/** \n" +
                " * Copyright Example Vendor, Sweden, 2014 \n" +
                " * http://www.vendor.example \n" +
                " *  \n" +
                " * Web worker methods wrapping the client side scripting. Generated by /Services/Directory/ScriptExposer.ashx \n" +
                " *  \n" +
                " */  \n" +
                "var bGroupAPIMethods = false; \n" +
                "var _inputParameters = null; \n" +
                "onmessage = function(context) { \n" +
                    "    " + "Core._signalStarted(); \n" +
                    "    " + "_inputParameters = context.data; \n" +
                    "    " + "try { \n" +
                        "        " + strFull + " \n" +
                    "    " + "} catch (exception) { \n" +
                    "    " + "    " + "Core._postFailure(exception); \n" +
                    "    " + "} \n" +
                    "    " + "Core._signalEnded(); \n" +
                "} \n";

            List<string> includeFilesList = new List<string>(new[] { "core.js" });

            // use string coming from Script editor
            string onlineScriptsPath = Path.Combine(m_GetOnlineScriptsDir(), "WelmeRel.VehicleTracker", "scripting", "api", "worker");
            foreach (string fileName in requestInfo.IncludedFiles)
            {
                // A requested name is kept only if it is a bare file name present in the worker
                // directory. A name with a directory part differs from its GetFileName result and
                // is skipped.
                if (fileName == Path.GetFileName(fileName) && File.Exists(Path.Combine(onlineScriptsPath, fileName)))
                {
                    includeFilesList.Add(fileName);
                }
            }

            foreach (string includeFileName in includeFilesList)
            {
                WEB_WORKERS_CODE += File.ReadAllText(Path.Combine(onlineScriptsPath, includeFileName)) + Environment.NewLine;
            }

            m_context.Response.ContentType = "text/javascript";
            m_context.Response.Write(WEB_WORKERS_CODE);
        }

        // Scripting API scenario. Used when running a script via Script popup form. Works like exposing a web service.
        public void ExposeScriptingAPI(RequestInfo requestInfo)
        {
            // Verify validity.
            Facade.GetSession(requestInfo.ApplicationID);

            string WEB_WORKERS_CODE = "/** \n" +
                " * Copyright Example Vendor, Sweden, 2014 \n" +
                " * http://www.vendor.example \n" +
                " * \n" +
                " * Scripting API methods. Generated by /Services/Directory/ScriptExposer.ashx \n" +
                " * \n" +
                " */ \n" +
                "var bGroupAPIMethods = true; \n";

            // Unlike the notifier variants, this appends every .js file in the worker directory,
            // core.js included, with no onmessage wrapper.
            WEB_WORKERS_CODE += m_GetAPIContent();

            m_context.Response.ContentType = "text/javascript";
            m_context.Response.Write(WEB_WORKERS_CODE);
        }

        private string m_GetAPIContent()
        {
            string apiFileContent = string.Empty;

            string onlineScriptsPath = Path.Combine(m_GetOnlineScriptsDir(), "WelmeRel.VehicleTracker", "scripting", "api", "worker");
            // Files arrive in whatever order Directory.GetFiles returns them, which is not
            // guaranteed. An empty directory yields an empty string.
            IEnumerable<string> jsFileName = System.IO.Directory.GetFiles(onlineScriptsPath, "*.js");
            foreach (string fileName in jsFileName)
            {
                apiFileContent += File.ReadAllText(fileName) + Environment.NewLine;
            }

            return apiFileContent;
        }

        private string m_GetOnlineScriptsDir()
        {
            // Resolves the application root through HttpContext.Current rather than m_context.
            // DirectoryInfo.FullName then gives the absolute path of the scripts folder beneath
            // it.
            string serverPath = HttpContext.Current.Server.MapPath("~");
            serverPath = Path.Combine(serverPath, "CallaVexScripts");
            DirectoryInfo dir = new DirectoryInfo(serverPath);
            return dir.FullName;
        }

        // Reusable structure to store parameters in.
        public struct RequestInfo
        {
            /// <summary>
            /// RequestInfo is a struct, so assigning or boxing it for Invoke makes a copy.
            /// ProcessRequest sets the method name on its local copy before the call.
            /// </summary>
            public string MethodName { get; set; }
            public int ApplicationID { get; set; }
            public int NotifierID { get; set; }
            public ScriptExecutionMode ScriptExecutionMode { get; set; }
            public string Script { get; set; }
            public List<string> IncludedFiles { get; set; }
        }
    }
}
