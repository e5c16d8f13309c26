using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelmeRel.Web.Tests
{
	/// <summary>
	/// A browser of the hosted site for the tests: keeps its cookies, follows redirects, and posts a WebForms page
	/// back with the page's hidden fields (view state, event validation) and the given form values.
	/// </summary>
	public class SiteClient
	{
		private readonly CookieContainer m_cookies = new CookieContainer();

		public SiteClient()
		{
		}

		/// <summary>Another window of the same browser (its cookies shared), as a page's script requests beside the page.</summary>
		public SiteClient(SiteClient browser)
		{
			m_cookies = browser.m_cookies;
		}

		/// <summary>The value of a cookie the site set (as a page's script reads it), null when there is none.</summary>
		public string Cookie(string strName)
		{
			Cookie cookie = m_cookies.GetCookies(new Uri(SiteFixture.BASE_URL + "/"))[strName];
			return cookie == null ? null : cookie.Value;
		}

		/// <summary>The URL of the last response, after redirects.</summary>
		public string Url { get; private set; }

		/// <summary>The URLs that the last request went through, redirects included.</summary>
		public List<string> Visited { get; private set; }

		public string Html { get; private set; }

		/// <summary>The browser's User-Agent header (none when null).</summary>
		public string UserAgent { get; set; }

		/// <summary>The body of the last response as it came (a file's bytes).</summary>
		public byte[] Body { get; private set; }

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

		/// <summary>
		/// Posts the last page back to its URL with the form's values as a browser sends them (hidden and text
		/// fields, checked boxes, selected options); the given fields replace them, a null value removes one.
		/// </summary>
		public string PostBack(IDictionary<string, string> dFields)
		{
			StringBuilder sbBody = new StringBuilder();
			foreach (KeyValuePair<string, string> field in m_Form(dFields))
			{
				sbBody.Append(sbBody.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(field.Key)).Append('=').Append(WebUtility.UrlEncode(field.Value));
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

		/// <summary>The last page's form values with the given fields in their place (a null value removes one).</summary>
		private Dictionary<string, string> m_Form(IDictionary<string, string> dFields)
		{
			Dictionary<string, string> dForm = FormValues();
			foreach (KeyValuePair<string, string> field in dFields)
			{
				if (field.Value == null)
				{
					dForm.Remove(field.Key);
				}
				else
				{
					dForm[field.Key] = field.Value;
				}
			}
			return dForm;
		}

		private static void m_Write(Stream stream, string strText)
		{
			byte[] arrText = Encoding.UTF8.GetBytes(strText);
			stream.Write(arrText, 0, arrText.Length);
		}

		/// <summary>The values that the last page's form would post, by field name.</summary>
		public Dictionary<string, string> FormValues()
		{
			Dictionary<string, string> dForm = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input ([^>]*)>"))
			{
				string strType = m_Attribute(m.Groups[1].Value, "type");
				string strName = m_Attribute(m.Groups[1].Value, "name");
				bool bChecked = m.Groups[1].Value.Contains("checked=\"checked\"");
				if (strName != null && !m.Groups[1].Value.Contains("disabled=\"disabled\"")
					&& (strType == "hidden" || strType == "text" || strType == "password" || ((strType == "checkbox" || strType == "radio") && bChecked)))
				{
					dForm[strName] = m_Attribute(m.Groups[1].Value, "value") ?? (strType == "checkbox" ? "on" : string.Empty);
				}
			}
			foreach (Match m in Regex.Matches(Html, "<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
			{
				Match option = Regex.Match(m.Groups[2].Value, "<option ([^>]*selected=\"selected\"[^>]*)>");
				option = option.Success ? option : Regex.Match(m.Groups[2].Value, "<option ([^>]*)>");
				if (m_Attribute(m.Groups[1].Value, "name") != null && option.Success)
				{
					dForm[m_Attribute(m.Groups[1].Value, "name")] = m_Attribute(option.Groups[1].Value, "value");
				}
			}
			foreach (Match m in Regex.Matches(Html, "<textarea [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
			{
				dForm[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
			}
			return dForm;
		}

		private static string m_Attribute(string strAttributes, string strName)
		{
			Match m = Regex.Match(strAttributes, "\\b" + strName + "=\"([^\"]*)\"");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		/// <summary>The text of the element with the given client ID (a Label's span).</summary>
		public string Text(string strClientID)
		{
			Match m = Regex.Match(Html, "id=\"" + Regex.Escape(strClientID) + "\"[^>]*>([^<]*)<");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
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
				request.UserAgent = UserAgent;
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
				using (MemoryStream body = new MemoryStream())
				{
					response.GetResponseStream().CopyTo(body);
					Url = uri.ToString();
					Body = body.ToArray();
					Html = new StreamReader(new MemoryStream(Body)).ReadToEnd();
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
