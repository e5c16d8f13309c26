using System;
using System.Web;
using System.Web.UI;
using Privitix.DAO;
using NLog;

namespace Privitix.Web
{
	public static class Url
	{
		//This method i used to append a query string to an url
		public static string AppendQueryStringParam(string strURL, string strKey, string strValue)
		{
			// A null or empty key returns the URL unchanged; the value is appended without
			// encoding.
			if (strURL == null)
				throw new ArgumentNullException("strURL must not be null");

			if (!string.IsNullOrEmpty(strKey))
			{
				string strParam = "?";

				// has query string in url?
				if (strURL.IndexOf("?") > -1)
				{
					strParam = "&";
				}

				strURL = strURL + strParam + strKey + "=" + strValue;
			}

			return strURL;
		}

		//Get Fuzzy Url compare for security level check
		public static bool FuzzyUrlCompare(string url0, string url1)
		{
			url0 = url0.Trim().ToLower();
			url1 = url1.Trim().ToLower();

			int index = url0.IndexOf("http://");
			if (index == 0)
			{
				url0 = url0.Substring("http://".Length);
			}
			index = url1.IndexOf("http://");
			if (index == 0)
			{
				url1 = url1.Substring("http://".Length);
			}
			index = url0.IndexOf("www.");
			if (index == 0)
			{
				url0 = url0.Substring("www.".Length);
			}
			index = url1.IndexOf("www.");
			if (index == 0)
			{
				url1 = url1.Substring("www.".Length);
			}
			index = url0.LastIndexOf('/');
			if (index != -1)
			{
				url0 = url0.Substring(0, index);
			}
			index = url1.LastIndexOf('/');
			if (index != -1)
			{
				url1 = url1.Substring(0, index);
			}

			return string.Compare(url0, url1) == 0;
		}

		//This method is used to decode an url
		public static string UrlDecode(string strURL, bool bIsBase64)
		{
			// UrlDecode turns '+' into a space, so for base64 values the spaces are turned back
			// into '+'.
			string ret = HttpUtility.UrlDecode(strURL);

			if (bIsBase64)
				ret = ret.Replace(" ", "+");

			return ret;
		}

		//This method is used to encode an url.
		public static string UrlEncode(string strURL)
		{
			return HttpUtility.UrlEncode(strURL);
		}

		public static string MapPath(string strVirtualPath, HttpContext context)
		{
			// A null context falls back to the current request.
			context = context == null ? HttpContext.Current : context;
			return context.Server.MapPath(strVirtualPath);
		}
		public static string ResolveVirtualPath(string strFilePath, HttpContext context)
		{
			string strAppPath = context.Request.PhysicalApplicationPath.TrimEnd(new char[] { '\\' });
			string strVirtualPath = strFilePath.Replace(strAppPath, string.Empty).Replace('\\', '/');
			if (context.Request.ApplicationPath != "/")
			{
				strVirtualPath = context.Request.ApplicationPath + strVirtualPath;
			}
			return strVirtualPath;
		}
		public static string ResolveApplicationBaseUrl(HttpContext context)
		{
			UriBuilder builder = new UriBuilder();
			builder.Host = context.Request.ServerVariables["SERVER_NAME"];
            builder.Scheme = context.Request.Url.Scheme;
			// Only port 80 is dropped; an https request on 443 keeps its port.
			if (context.Request.Url.Port != 80)
			{
				builder.Port = context.Request.Url.Port;
			}
			builder.Path = context.Request.ApplicationPath;
			return builder.ToString();
		}

		public static string GetBasePath()
		{
			// Get the virtual application path, like "/appvirtualpath/"
			string basePath = VirtualPathUtility.ToAbsolute("~/");

			// Make sure we always have a forward slash at the end, even if the app is in the root.  That is, the application path might be /virtualapp/ or just /
			basePath = VirtualPathUtility.AppendTrailingSlash(basePath);

			return basePath;
		}

		/// <summary>
		/// Ports 80 and 443 are both left out whatever the scheme.
		/// </summary>
		public static string GetBaseUrl(HttpContext context)
		{
			string protocol = context.Request.ServerVariables["SERVER_PORT_SECURE"];
			protocol = protocol == null || protocol == "0" ? "http://" : "https://";
			string server = context.Request.ServerVariables["SERVER_NAME"];
			string port = context.Request.ServerVariables["SERVER_PORT"];
			port = (port == null || port == "80") || port == "443" ? "" : ":" + port;
			string basepath = GetBasePath();
			return protocol + server + port + basepath;
		}
	}
}
