using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// A browser of the hosted site for the tests: keeps its cookies, follows redirects, and posts a WebForms page
	/// back with the page's hidden fields (view state, event validation) and the given form values.
	/// </summary>
	public class SiteClient
	{
		private readonly CookieContainer m_cookies = new CookieContainer();

		/// <summary>The URL of the last response, after redirects.</summary>
		public string Url { get; private set; }

		/// <summary>The URLs that the last request went through, redirects included.</summary>
		public List<string> Visited { get; private set; }

		public string Html { get; private set; }

		public string Get(string strPath)
		{
			return m_Send(strPath, null, null);
		}

		public string Post(string strPath, string strContentType, string strBody)
		{
			return m_Send(strPath, strContentType, strBody);
		}

		/// <summary>Posts the last page back to its URL.</summary>
		public string PostBack(IDictionary<string, string> dFields)
		{
			Dictionary<string, string> dForm = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
			{
				dForm[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
			}
			foreach (KeyValuePair<string, string> field in dFields)
			{
				dForm[field.Key] = field.Value;
			}
			StringBuilder sbBody = new StringBuilder();
			foreach (KeyValuePair<string, string> field in dForm)
			{
				sbBody.Append(sbBody.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
			}
			return m_Send(Url, "application/x-www-form-urlencoded", sbBody.ToString());
		}

		/// <summary>The text of the element with the given client ID (a Label's span).</summary>
		public string Text(string strClientID)
		{
			Match m = Regex.Match(Html, "id=\"" + Regex.Escape(strClientID) + "\"[^>]*>([^<]*)<");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		private string m_Send(string strUrl, string strContentType, string strBody)
		{
			Visited = new List<string>();
			Uri uri = new Uri(new Uri(SiteFixture.BASE_URL + "/"), strUrl);
			for (int i = 0; i < 10; i++)
			{
				Visited.Add(uri.ToString());
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.CookieContainer = m_cookies;
				request.AllowAutoRedirect = false;
				request.Timeout = 120000;
				if (strBody != null)
				{
					request.Method = "POST";
					request.ContentType = strContentType;
					byte[] arrBody = Encoding.UTF8.GetBytes(strBody);
					using (Stream body = request.GetRequestStream())
					{
						body.Write(arrBody, 0, arrBody.Length);
					}
				}
				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException ex) when (ex.Response != null)
				{
					response = (HttpWebResponse)ex.Response;
				}
				using (response)
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					Url = uri.ToString();
					Html = reader.ReadToEnd();
					int iStatus = (int)response.StatusCode;
					if (iStatus < 300 || iStatus >= 400 || response.Headers["Location"] == null)
					{
						break;
					}
					uri = new Uri(uri, response.Headers["Location"]);
					strBody = null;
				}
			}
			return Html;
		}
	}
}
