using System;
using System.Web;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Activity;
using Privitix.Configuration;
using System.Configuration;

namespace Privitix.Web
{
	public class Environment
	{
		public static string GetRpcServiceBaseURL()
		{
			return GetRpcServiceBaseURL(false);
		}

		public static string GetRpcServiceBaseURL(bool bLocal)
		{
			string strBaseURL = ResolveBaseURL(bLocal);
			return string.Format("{0}/comWelmeRel/rpc", strBaseURL);
		}

		public static string GetIISServiceBaseURL()
		{
			return GetIISServiceBaseURL(false);
		}

		public static string GetIISServiceBaseURL(bool bLocal)
		{
			return GetIISBaseURL(bLocal, "/Services");
		}

		public static string GetIISBaseURL()
		{
			return GetIISBaseURL(false, string.Empty);
		}

		public static string GetIISBaseURL(bool bLocal, string strSuffix)
		{
			string strBaseURL = ResolveBaseURL(bLocal);
			string strBasePath = ResolveBasePath();

			return string.IsNullOrEmpty(strBasePath) ? string.Format("{0}{1}", strBaseURL, strSuffix) : string.Format("{0}/{1}{2}", strBaseURL, strBasePath, strSuffix);
		}

		private static string ResolveBasePath()
		{
			string strBasePath = Privitix.Directory.SettingsManager.GetSiteSettings().GetValue("WebAppBasePath") as string;
			// An unset value becomes "/", which the trim below turns into an empty string, so the
			// root path is returned as empty.
			strBasePath = string.IsNullOrEmpty(strBasePath) ? "/" : strBasePath;
			strBasePath = strBasePath.Trim('/');
			return strBasePath;
		}

		private static string ResolveBaseURL(bool bLocal)
		{
			string strHost = ConfigurationManager.AppSettings["ServiceAddress"];
			if (string.IsNullOrEmpty(strHost))
			{
				strHost = ConfigurationManager.AppSettings["ServerAddress"];
			}
			if (string.IsNullOrEmpty(strHost))
			{
				strHost = "localhost";
			}

			object oURI_SCHEME = Privitix.Directory.SettingsManager.GetSiteSettings().GetValue("URI_SCHEME");
			string strScheme = oURI_SCHEME == null ? Uri.UriSchemeHttp : (string)oURI_SCHEME;
			// Any scheme other than http uses the HTTPS port key.
			string strPutPortKey = strScheme == Uri.UriSchemeHttp ? "HTTP_PUSH_PORT" : "HTTPS_PUSH_PORT";

			object oPort = Privitix.Directory.SettingsManager.GetSiteSettings().GetValue(strPutPortKey);

			// When no port is configured, http gets 80 and any other scheme gets 443. The port is
			// always written into the URL, even when it is the default.
			int iPort = oPort == null ? (strScheme == Uri.UriSchemeHttp ? 80 : 443) : Convert.ToInt32(oPort);

			object oURI_HOSTNAME = Privitix.Directory.SettingsManager.GetSiteSettings().GetValue("URI_HOSTNAME");
			string strHostname = oURI_HOSTNAME == null ? string.Empty : (string)oURI_HOSTNAME;
			if (!bLocal && !string.IsNullOrEmpty(strHostname))
			{
				strHost = strHostname;
			}

			strHost = strHost.Trim('/');
			return string.Format("{0}://{1}:{2}", strScheme, strHost, iPort);
		}

	}

}
