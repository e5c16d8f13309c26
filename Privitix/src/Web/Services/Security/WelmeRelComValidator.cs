/*
 * Accepts a request only when its referrer host fuzzily matches the request host or the host of a
 * configured allowed site. A missing referrer is rejected.
 */
namespace Privitix.Web.Services.Security
{
	using System;
	using System.Collections.Generic;
	using System.Web;
	using Privitix.Directory;
	using NLog;

	public class WelmeRelComValidator : Validator
	{
		/// <summary>
		/// Default sites, used to seed the ALLOWED_XSS_SITES setting when it is absent.
		/// </summary>
		private string m_strWelmeRelComUrl    = "http://portal.example";
		private string m_strRackforceUrl     = "http://hosting.portal.example";
		private string m_strStageOutUrl      = "http://staging.portal.example";
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public override bool Validate(System.Web.HttpRequest httpReq, System.Collections.IDictionary requestParameters)
		{
			bool bValidated = false;
			if(httpReq.UrlReferrer != null)
			{
				logger.Info("Enter Validating Request from UrlReferer = {0}", httpReq.UrlReferrer);
				if( Url.FuzzyUrlCompare( httpReq.UrlReferrer.Host.ToString(), httpReq.Url.Host.ToString() ) )
				{
					logger.Debug("Referrer and Request Url same, Allowed");
					bValidated = true;
				}
				else
					foreach(Uri uriCurr in AllowedSites)
					{
						if( Url.FuzzyUrlCompare( httpReq.UrlReferrer.Host.ToString(), uriCurr.Host.ToString() ) )
						{
							logger.Debug("Request from {0} allowed", uriCurr);
							bValidated = true;
							break;
						}
					}
			}
			else
			{
				logger.Info("Referer Is Null. Not allowed");
			}
			
			logger.Info("Request Valid = {0}", bValidated);
			return bValidated;
		}

		/// <summary>
		/// A lazy iterator. When the setting is missing, it writes the defaults, saves them and
		/// reads them back. If the read still fails, it uses the defaults directly.
		/// </summary>
		protected virtual IEnumerable<Uri> AllowedSites
		{
			get
			{
				SiteSettings ss = SettingsManager.GetSiteSettings();
				string val = ss.GetValue("ALLOWED_XSS_SITES") as string;
				if (val == null)
				{
					ss.SetValue("ALLOWED_XSS_SITES", m_strWelmeRelComUrl + ";" + m_strRackforceUrl + ";" + m_strStageOutUrl);
					ss.Update();
					val = ss.GetValue("ALLOWED_XSS_SITES") as string;
					if(val == null)
					{
						logger.Error("Could not load allowed sites from SiteSettings. Using default sites");
						val = m_strWelmeRelComUrl + ";" + m_strRackforceUrl + ";" + m_strStageOutUrl;
					}
				}

				// Entries are separated by ";". Each entry must be an absolute URI, or new Uri
				// throws during the caller's loop. An empty entry, such as one left by a trailing
				// ";", throws too.
				foreach(string key in val.Split(';'))
				{
					Uri strUri;
					strUri = new Uri(key);
					yield return strUri;
				}
				
			}
		}
	}
}
