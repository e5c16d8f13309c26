/*
 * Writes a JavaScript bootstrap that defines the client-side Context and an empty
 * Privitix.Settings. It then emits a document.write block that loads the Closure base, an optional
 * deps file, the deps.ashx dependency list and the language script. Query values choose debug or
 * minified scripts, JSONP mode, proxy deps and an optional remote base path. Paths are JavaScript-
 * or attribute-encoded before going into the script, and all work runs between
 * DAOFactory.StartRoundTrip and EndRoundTrip.
 */
using Privitix.Json.Rpc;
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Privitix;
using Privitix.DAO;
using Privitix.Web;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Net.Http;
using WelmeRel.Online.Services;

namespace WelmeRel.ServiceDeps {
  public class core : IHttpHandler {

    public void ProcessRequest(HttpContext context) {
      try {
        DAOFactory.StartRoundTrip();
        context.Response.ContentType = "text/javascript";

        string version = context.Request.QueryString["v"];
        string debug = context.Request.QueryString["debug"];
        bool debugBool = false;
        if (!string.IsNullOrEmpty(debug)) {
          // Convert.ToBoolean accepts only true or false in any case; any other value throws
          // FormatException, and the round trip is still ended in finally.
          debugBool = Convert.ToBoolean(debug);
        }

        // These flags are converted directly, and a missing value is null, which Convert.ToBoolean
        // turns into false.
        bool useProxyDeps = Convert.ToBoolean(context.Request.QueryString["deps"]);
        bool isJsonp = Convert.ToBoolean(context.Request.QueryString["xss"]);

        // base url overrides url from request 
        string requestBasePath = context.Request.QueryString["basePath"];
        int appId = 0;
        // A missing or non-numeric appid leaves appId at 0, which is written into
        // Context.Session.ApplicationId.
        int.TryParse(Convert.ToString(context.Request.QueryString["appid"]), out appId);

        string basePath = isJsonp ? Url.GetBaseUrl(context) : Url.GetBasePath();
        string serviceBasePath = basePath;
        bool isRemote = false;
        // A supplied basePath takes over the script paths, while serviceBasePath switches to
        // Url.GetBaseUrl of this request and the page is marked remote.
        if (!string.IsNullOrEmpty(requestBasePath)) {
          basePath = requestBasePath;
          serviceBasePath = Url.GetBaseUrl(context);
          isRemote = true;
        }

        serviceBasePath = serviceBasePath + "Services";

        string commonScriptPath = basePath + "CommonScripts";
        string welmeRelScriptPath = basePath + "CallaVexScripts";

        // handles /apps/user/client/...
        string relServicePath = "";
        // Counts directory levels for the relative root. For a basePath of /apps/user/ the split
        // gives four parts, and four minus two is 2, so relServicePath becomes ../../.
        int level = basePath.Split('/').Length - 2;
        while (level > 0) {
          relServicePath += "../";
          level--;
        }
      
        WelmeRel.Online.Services.WelmeRelTcpListenerReader tcpReader = new WelmeRel.Online.Services.WelmeRelTcpListenerReader();
        int tcpPort = tcpReader.GetWelmeRelTcpPort();

        // Braces are doubled because the text is a format string. Placeholders 0 to 6 are the
        // version, the m path, the base path, appId, the mode name, the TCP port and the relative
        // path.
        context.Response.Write(
string.Format(@"/**
 * Copyright Example Vendor, Sweden, 2015
 * http://vendor.example
 *
 * Mode: {4}
 */

if (typeof WelmeRel == 'undefined')
	WelmeRel = {{}};
if (typeof Privitix == 'undefined')
	Privitix = {{}};

var Context = {{
	Session: {{
		ApplicationId: {3}, 
		Applications: {{}}, // id->app. added on Login
		UserId: 0,
		UserName: '',
		Hash: '' // added on Login
	}},
	Server: {{
		ApplicationBasePath: '{1}',	// updated on start
		RootPath: '{2}',
		Version: '{0}',
		PortTcp: {5},
		RootRelativePath: '{6}' 
	}},
	Locale: {{
		Culture: 'invariant',
		Language: 'english',
		_tzData: null
	}},
	Privileges: {{
		// will be filled on Login
		app: {{}}
	}}
}};

// empty Settings. Filled on login
Privitix.Settings = {{
	site: {{}},
	application: {{
		// .. each app will store a separate dict here. filled on application select
	}},
	user: {{}}
}};

//Privitix.Settings.site = Privitix.Settings.site || {{}};
//Privitix.Settings.application = Privitix.Settings.application || {{}};
//Privitix.Settings.user = Privitix.Settings.user || {{}};

", "4.0.0.5211", JsString(basePath + "m"), JsString(basePath), appId, debugBool ? "DEBUG" : "RELEASE", tcpPort, relServicePath));


        string DEPS = "";
        
        string closureBase = debugBool ? "" : ".min";
        string compiled = debugBool ? "" : "compiled/";
        string debugUrlParam = debugBool ? "&debug=true" : "";
        string useProxyDepsStr = useProxyDeps ? "true" : "false";
        // In JSONP mode this is false, and the generated if then skips the whole document.write
        // block.
        string useProxyDepsInverseStr = isJsonp ? "false" : "true";
        string debugStr = debugBool ? "true" : "false";
        string isRemoteStr = isRemote ? "&remote=true" : "";
        // Localization is required only when the page is not remote.
        string isRemoteInverseStr = isRemote ? "false" : "true";

        DEPS = string.Format(@"
var CLOSURE_NO_DEPS = true;
var CLOSURE_BASE_PATH = '{0}';

if ({9}) {{
	document.write(
		'<script src=""{1}/closure/goog/base{5}.js?v={4}""></script>' +
		({8} ? '<script src=""{2}/{6}deps.js?v={4}""></script>' : '') +
		'<script src=""{3}/deps.ashx?v={13}{7}{11}""></script>' + 
		'<script src=""{1}/Privitix.Common/language{5}.js?v={4}""></script>' +
		'<script>Privitix.Language._enableWarnings = {10};</script>' +
		({12} ? '<script>goog.require(""WelmeRel.Server.Rpc.Localization"");</script>' : '')
	);
}}
", 
JsString(basePath), //0
JsAttribute(commonScriptPath),  //1
JsAttribute(welmeRelScriptPath), //2
JsAttribute(serviceBasePath),  //3
"4.0.0.5211",  //4
closureBase, //5
compiled, //6
debugUrlParam, //7
useProxyDepsStr, //8
useProxyDepsInverseStr, //9
debugStr, //10
isRemoteStr, //11
isRemoteInverseStr, //12
!string.IsNullOrEmpty(version) ? JsAttribute(version) : "4.0.0.5211" //13
);

        context.Response.Write(DEPS);
      } finally {
        DAOFactory.EndRoundTrip("core.ashx");
      }
    }

    public bool IsReusable {
      get {
        return false;
      }
    }

    /// <summary>
    /// Used for values placed inside single-quoted JavaScript strings.
    /// </summary>
    private static string JsString(string value) {
      return HttpUtility.JavaScriptStringEncode(value);
    }

    /// <summary>
    /// HTML-attribute encoding comes first because these values end up inside src attributes
    /// written by document.write; the JavaScript encoding then keeps them valid in the surrounding
    /// string.
    /// </summary>
    private static string JsAttribute(string value) {
      return HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlAttributeEncode(value));
    }
  }
}
