/*
 * Builds JSON-RPC POST requests carrying an optional session cookie, and checks their responses.
 * SetupWebRequest has already written the body when it returns, so callers only call GetResponse
 * and then HandleResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Privitix.Directory;
using Privitix.Web.Services.Json;
using Jayrock.Json;
using System.Web;
using NLog;

namespace Privitix.Web.Services.Json
{
	public class JsonRequest
	{
		public static HttpWebRequest SetupWebRequest(Session session, string strUrl, string strMethod, JsonObject joParams)
		{
			return SetupWebRequest(session, strUrl, strMethod, joParams, false);
		}

		public static HttpWebRequest SetupWebRequest(Session session, string strUrl, string strMethod, JsonObject joParams, bool bAcceptGzip)
		{
			return SetupWebRequest(session, strUrl, strMethod, joParams, bAcceptGzip, null);
		}
		public static HttpWebRequest SetupWebRequest(Session session, string strUrl, string strMethod, JsonObject joParams, bool bAcceptGzip, System.Net.IPEndPoint ipend)
		{
			//setup client cookie container
			Uri uri = new Uri(strUrl);
			CookieContainer cookies = new CookieContainer();
			if (session != null)
			{
				// A session with ID 0 and source address "void" has its address cleared and is
				// saved before its ID goes into the cookie.
				if (session.ID == 0 && session.SourceAddress == "void")
				{
					session.SourceAddress = string.Empty;
					session.Update();
				}
				CookieCollection cookieCollection = new CookieCollection();
				// Setting SessionID adds an encrypted session cookie, scoped to this URL's path
				// and host, to cookieCollection.
				SessionCookie sessionCookie = new SessionCookie(cookieCollection, uri.PathAndQuery, uri.Host);
				sessionCookie.SessionID = session.ID;
				cookies.Add(cookieCollection);
			}

			// The id is always 1; for method "echo" the body holds id 1, method echo and the given
			// params object.
			JsonObject joRequest = new JsonObject(
				new string[] { "id", "method", "params" },
				new object[] { 1, strMethod, joParams }
				);
			byte[] data = Encoding.UTF8.GetBytes(joRequest.ToString());
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
			webRequest.Method = "POST";
			webRequest.ContentType = "application/json; charset=UTF-8";
			webRequest.ContentLength = data.Length;
			webRequest.Accept = "*/*";
			// Without Expect: 100-continue, the body is sent with the headers instead of waiting
			// for the server's go-ahead.
			webRequest.ServicePoint.Expect100Continue = false;
			webRequest.Headers.Add("X-JSON-RPC", strMethod);
			if (ipend != null)
			{
				// Pins the local endpoint for new connections of this service point, which is
				// shared by requests to the same host.
				webRequest.ServicePoint.BindIPEndPointDelegate = (servicePoint, remoteEndPoint, retryCount) =>
				{
					return ipend;
				};
			}
			if (bAcceptGzip)
			{
				webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			}
			webRequest.CookieContainer = cookies;
			webRequest.Referer = strUrl;
			using (Stream stream = webRequest.GetRequestStream())
			{
				stream.Write(data, 0, data.Length);
			}

			return webRequest;
		}

		public static StreamReader HandleResponse(WebResponse objResponse)
		{
			// Any status other than 200 OK, including other 2xx codes, throws with the status
			// description. The caller must dispose the returned reader.
			if (((HttpWebResponse)objResponse).StatusCode != HttpStatusCode.OK)
			{
				throw new Exception(((HttpWebResponse)objResponse).StatusDescription.ToString());
			}

			return new StreamReader(objResponse.GetResponseStream());
		}
	}
}
