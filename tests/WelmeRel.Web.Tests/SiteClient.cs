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

		/// <summary>Posts as a script of the page at strReferer does (its URL sent as the Referer).</summary>
		public string Post(string strPath, string strContentType, string strBody, string strReferer)
		{
			return m_Send(strPath, strContentType, Encoding.UTF8.GetBytes(strBody), strReferer);
		}

		/// <summary>Posts the last page back to its URL.</summary>
		public string PostBack(IDictionary<string, string> dFields)
		{
			Dictionary<string, string> dForm = m_Form(dFields);
			StringBuilder sbBody = new StringBuilder();
			foreach (KeyValuePair<string, string> field in dForm)
			{
				sbBody.Append(sbBody.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
			}
			return m_Send(Url, "application/x-www-form-urlencoded", sbBody.ToString());
		}

		/// <summary>Posts the last page back as multipart/form-data, with a file in the file input strFileField.</summary>
		public string PostBack(IDictionary<string, string> dFields, string strFileField, string strFileName, byte[] arrFile)
		{
			const string BOUNDARY = "----SiteClientBoundary";
			MemoryStream body = new MemoryStream();
			foreach (KeyValuePair<string, string> field in m_Form(dFields))
			{
				m_Write(body, "--" + BOUNDARY + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
			}
			m_Write(body, "--" + BOUNDARY + "\r\nContent-Disposition: form-data; name=\"" + strFileField + "\"; filename=\"" + strFileName +
				"\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			body.Write(arrFile, 0, arrFile.Length);
			m_Write(body, "\r\n--" + BOUNDARY + "--\r\n");
			return m_Send(Url, "multipart/form-data; boundary=" + BOUNDARY, body.ToArray(), null);
		}

		/// <summary>The last page's hidden fields (view state, event validation) with the given form values.</summary>
		private Dictionary<string, string> m_Form(IDictionary<string, string> dFields)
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
			return dForm;
		}

		private static void m_Write(Stream stream, string strText)
		{
			byte[] arrText = Encoding.UTF8.GetBytes(strText);
			stream.Write(arrText, 0, arrText.Length);
		}

		/// <summary>The text of the element with the given client ID (a Label's span).</summary>
		public string Text(string strClientID)
		{
			Match m = Regex.Match(Html, "id=\"" + Regex.Escape(strClientID) + "\"[^>]*>([^<]*)<");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		private string m_Send(string strUrl, string strContentType, string strBody)
		{
			return m_Send(strUrl, strContentType, strBody == null ? null : Encoding.UTF8.GetBytes(strBody), null);
		}

		private string m_Send(string strUrl, string strContentType, byte[] arrBody, string strReferer)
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
				if (strReferer != null)
				{
					request.Referer = new Uri(new Uri(SiteFixture.BASE_URL + "/"), strReferer).ToString();
				}
				if (arrBody != null)
				{
					request.Method = "POST";
					request.ContentType = strContentType;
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
					arrBody = null;
				}
			}
			return Html;
		}
	}
}
