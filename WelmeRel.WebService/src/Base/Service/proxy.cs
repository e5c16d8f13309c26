/*
 * Serves a generated JavaScript client proxy for the push or rpc service, chosen by the type query
 * value. ProcessRequest runs inside an AutoRoundTrip scope and first updates configuration from
 * the request URL. SetupResponse then sets the content type and either gzip or UTF-8, and a
 * generator writes straight to the output stream. A type matching neither value leaves the body
 * empty, and any exception is logged and rethrown.
 */
using Privitix.Json.Rpc;
using System;
using System.Web;
using System.IO.Compression;
using System.Text;
using Privitix;
using Privitix.DAO;
using Jayrock.JsonRpc.Web;
using NLog;
using WelmeRel.Base.Service;
using WelmeRel.Online.Net.Http;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.Base.Service {
  public class proxy : IHttpHandler {
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    public void ProcessRequest(HttpContext context) {
      // A missing type parameter becomes empty, so the case-insensitive comparisons below never
      // see null.
      string type = context.Request.QueryString["type"] ?? string.Empty;
      using (new AutoRoundTrip()) {
        try {
          // Update the paths.
          WelmeRel.Online.Net.Http.ConfigurationHelper.ValidateAndUpdateSettings(context.Request.Url);

          // Set up the response.
          SetupResponse(context);

          if (string.Compare(type, "push", StringComparison.InvariantCultureIgnoreCase) == 0) {
            // Generate and write the proxy to the stream.
            JsProxyGenerator.GenerateProxy(context.Response.OutputStream, context.Request.Url);
          }

          if (string.Compare(type, "rpc", StringComparison.InvariantCultureIgnoreCase) == 0) {
            // Generate and write the proxy to the stream.
            JsRpcProxyGenerator.GenerateProxy(context.Response.OutputStream, context.Request.Url);
          }

        } catch (Exception exc) {
          // The error is logged under the exception's type name and then rethrown, so ASP.NET
          // still reports the failure.
          m_nlog.ErrorException(exc.GetType().ToString(), exc);
          throw;
        }
      }
    }

    void SetupResponse(HttpContext context) {
      context.Response.ContentType = "text/javascript";

      // Check if GZIP encoding is accepted by the user.
      string acceptEncoding = context.Request.Headers["Accept-Encoding"];
      if (!String.IsNullOrEmpty(acceptEncoding) && acceptEncoding.IndexOf("gzip", StringComparison.InvariantCultureIgnoreCase) > -1) {
        // The gzip stream wraps the response's existing filter, so everything the generators write
        // is compressed, and the header tells the client to expect that.
        context.Response.Filter = new GZipStream(HttpContext.Current.Response.Filter, CompressionMode.Compress);
        context.Response.AddHeader("Content-Encoding", "gzip");
      } else {
        context.Response.ContentEncoding = Encoding.UTF8;
      }
    }

    public bool IsReusable {
      get {
        return false;
      }
    }
  }
}
