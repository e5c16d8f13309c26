/*
 * Builds the Closure dependency list that the core bootstrap loads, as goog.addDependency calls
 * for plugin services, core services, the track exporter, dojo, and the push and rpc proxies.
 * Plugin services are found by reflection once per application domain and cached in a static list
 * guarded by a lock. A core service entry is left out when a plugin already serves the same
 * namespace. The xss, remote and debug query values pick the proxy request type, a remote prefix
 * and the dojo build.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Privitix;
using Privitix.DAO;
using Privitix.Web;
using Privitix.Threading;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Net.Http;
using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.ServiceDeps {
  [WebService(Namespace = "http://tempuri.org/")]
  [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
  public class deps : IHttpHandler {
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    private static List<KeyValuePair<IPluginableService, string>> m_PluginServices = null;
    private static object m_ServiceLock = new object();

    public void ProcessRequest(HttpContext context) {
      try {
        DAOFactory.StartRoundTrip();
        context.Response.ContentType = "text/javascript";

        string debug = context.Request.QueryString["debug"];
        bool debugBool = false;
        if (!string.IsNullOrEmpty(debug)) {
          debugBool = Convert.ToBoolean(debug);
        }
        // This value becomes the bare query key in each dependency URL, asking the service for
        // either a JSONP or a plain proxy.
        string requestType = Convert.ToBoolean(context.Request.QueryString["xss"]) ? "jsonpproxy" : "proxy";
        // When remote, this prefix starts every service URL built here.
        string isRemote = Convert.ToBoolean(context.Request.QueryString["remote"]) ? "{{remote}}" : "";

        // Generate the dependencies for the sub-pages.
        StringBuilder pluginDepsText = new StringBuilder("// IPluginableJsonService\n");
        List<KeyValuePair<IPluginableService, string>> pluginList = GetPluginServices();
        foreach (KeyValuePair<IPluginableService, string> plugin in pluginList) {
          IPluginableService ipluginableService = plugin.Key;
          // The version of each plugin's loaded type becomes the v cache parameter. Its namespace
          // sets both the URL query value and the provided WelmeRel.Server symbol.
          pluginDepsText.AppendLine(string.Format("goog.addDependency('{4}{0}?{3}&namespace={1}&v={2}', ['WelmeRel.Server.{1}'], ['WelmeRel.Server']);",
                                          ipluginableService.Url, ipluginableService.Namespace, plugin.Value, requestType, isRemote));
        }

        // Add push and rpc deps
        StringBuilder jsonpDepsText = JsDepsGenerator.GeneratePushDeps(isRemote);
        StringBuilder proxyDepsText = JsDepsGenerator.GenerateRpcDeps(isRemote); 

        StringBuilder coreExportText = new StringBuilder("// CoreServices \n");
        Dictionary<String, String> coreExports = new Dictionary<string, string>();
        coreExports["Directory"] = string.Format("goog.addDependency('{2}Services/Directory.ashx?{1}&namespace=Directory&v={0}', ['WelmeRel.Server.Directory'], ['WelmeRel.Server']);\n",
                                           "4.0.0.5211", requestType, isRemote);
        coreExports["Maps"] = string.Format("goog.addDependency('{2}Services/Map.ashx?{1}&namespace=Maps&v={0}', ['WelmeRel.Server.Maps'], ['WelmeRel.Server']);\n",
                                          "4.0.0.5211", requestType, isRemote);
        coreExports["Deploy"] = string.Format("goog.addDependency('{2}Services/Deploy.ashx?{1}&namespace=Deploy&v={0}', ['WelmeRel.Server.Deploy'], ['WelmeRel.Server']);\n",                                           "4.0.0.5211", requestType, isRemote);

        foreach (string strNamespace in coreExports.Keys) {
          // Ugly check to see if there's a stream equivalence before we default to RPC
          if (!pluginList.Exists(pluginableService => pluginableService.Key.Namespace == strNamespace)) {
            coreExportText.AppendLine(coreExports[strNamespace]);
          }
        }

        // Every built piece is concatenated into the format string itself, so their doubled braces
        // collapse to {remote}, and any other brace inside them is read as a format item. The
        // placeholders are the version, the dojo folder and the request type.
        context.Response.Write(string.Format("// Special case dependencies for services and files outside our control\n" +
"// Mode: " + (debugBool ? "DEBUG" : "RELEASE") + "\n" +
coreExportText.ToString() + "// This is Not a JSON RPC. Do a FORM submit to WelmeRel.Server._TrackExporter.url. See track_export.js\n" +
"goog.addDependency('" + isRemote + "Services/TrackExporter.ashx?{2}&namespace=_TrackExporter&v={0}', ['WelmeRel.Server._TrackExporter'], []);\n" +
"goog.addDependency('CommonScripts/{1}/dojo/dojo.js?v={0}', ['dojo'], []);\n" +
pluginDepsText.ToString() + jsonpDepsText.ToString() + proxyDepsText.ToString(), "4.0.0.5211", debugBool ? "dojo_uncompressed" : "dojo", requestType));
      } finally {
        DAOFactory.EndRoundTrip("deps.ashx");
      }
    }

    public bool IsReusable {
      get {
        return false;
      }
    }

    private List<KeyValuePair<IPluginableService, string>> GetPluginServices() {
      // The check is done twice: the unlocked test skips the lock once loading is done, and the
      // test inside the lock stops a waiting thread from loading again.
      if (m_PluginServices == null) {
        using (TimedLock.Lock(m_ServiceLock, "Load Plugin Services")) {
          if (m_PluginServices == null) {
            // The list is filled locally and published only when complete, so readers never see a
            // half-built list.
            List<KeyValuePair<IPluginableService, string>> loaded = new List<KeyValuePair<IPluginableService, string>>();
            TypeCollection types = new TypeCollection();
            types.LoadByBaseType(typeof(PluginableJsonServiceBase));

            foreach (LoadableType lt in types) {
              try {
                IPluginableService loadedService = TypeManager.Load(lt) as IPluginableService;
                if (loadedService != null) {
                  loaded.Add(new KeyValuePair<IPluginableService, string>(loadedService, lt.Version));
                }
              } catch {
                m_nlog.Error("Failed to load PluginService: {0}", lt);
              }
            }

            // Stream RPC handlers are added after the JSON services, and each is kept only if it
            // implements IPluginableService.
            types = new TypeCollection();
            types.LoadByBaseType(typeof(PluginableStreamRpcHandler));

            foreach (LoadableType lt in types) {
              try {
                IPluginableService loadedStreamService = TypeManager.Load(lt) as IPluginableService;
                if (loadedStreamService != null) {
                  loaded.Add(new KeyValuePair<IPluginableService, string>(loadedStreamService, lt.Version));
                }
              } catch {
                m_nlog.Error("Failed to load PluginService: {0}", lt);
              }
            }
            m_PluginServices = loaded;
          }
        }// Use the cached Types.
      }
      return m_PluginServices;
    }
  }
}
