/*
 * Fetches the site admin news feed over HTTP with the process's default credentials, deserializes
 * the XML into SiteAdminNews and sorts the items newest first. Any exception inside the try is
 * logged and swallowed, so callers get whatever sanews holds at that point. If the request or
 * deserialization fails, that is an empty SiteAdminNews whose News list is null.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using Privitix.Web.Services;
using Privitix.Directory;

using NLog;


namespace WelmeRel.Online.Services.News
{
	public class NewsFacade : ServiceFacadeBase
	{
		private readonly int _iSessionID;
		public const string SITE_ADMIN_NEWS_REPOSITORY = "http://feed.example/sa_feed";

		public NewsFacade(int iSessionID)
		{
			_iSessionID = iSessionID;
		}

		protected override int GetSessionID
		{
			get { return _iSessionID; }
		}

		public SiteAdminNews GetSiteAdminNews(int iApplicationID) {
			// This call sits outside the try, so anything it throws reaches the caller instead of
			// the log.
			Session sess = GetSession(iApplicationID);

			SiteAdminNews sanews = new SiteAdminNews();
			try {
				string sURL = SITE_ADMIN_NEWS_REPOSITORY;

				HttpWebRequest wrWebRequest = (HttpWebRequest)WebRequest.Create(sURL);
				wrWebRequest.ContentType = "text/xml";
				wrWebRequest.ContentLength = 0;
				wrWebRequest.Method = "GET";
				wrWebRequest.UseDefaultCredentials = true;
				wrWebRequest.PreAuthenticate = true;
				wrWebRequest.Credentials = CredentialCache.DefaultCredentials;

				XmlSerializer xmlSaNewsSerializer = new XmlSerializer(typeof(SiteAdminNews));
				using(WebResponse wrResponse = wrWebRequest.GetResponse()) {
					using(StreamReader stmReader = new StreamReader(wrResponse.GetResponseStream())) {
						sanews = xmlSaNewsSerializer.Deserialize(stmReader) as SiteAdminNews;
					}
				}
				if(sanews != null && sanews.News != null && sanews.News.Count > 0) {
					// Negating CompareTo sorts descending: if news1 is later, CompareTo gives 1
					// and the comparer returns -1, placing news1 first. A DatePublished that
					// DateTime.Parse rejects makes Sort throw, which the catch below logs.
					sanews.News.Sort(delegate(NewsItem news1, NewsItem news2) {
						return -1 * DateTime.Parse(news1.DatePublished).CompareTo(DateTime.Parse(news2.DatePublished));
					});
				}
			} catch(Exception ex) {
				LogManager.GetCurrentClassLogger().ErrorException("Could not load news from repository.",ex);
			}
			return sanews;
		}
	}
}
