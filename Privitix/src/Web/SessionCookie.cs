using System;
using System.Web;
using Privitix.DAO;
using System.Net;
using NLog;

namespace Privitix.Web
{
	/// <summary>
	/// Reads and writes the encrypted session and application ids, either on the ASP.NET
	/// request/response or on a plain cookie collection for outgoing calls.
	/// </summary>
	public class SessionCookie
	{
		private HttpContext m_Context;
		private CookieCollection m_CookieCollection;
		private string m_strDomain;
		private string m_strPath;

		public SessionCookie(HttpContext httpContext)
		{
			m_Context = httpContext;
		}

		public SessionCookie(CookieCollection cookieCollection, string strPath, string strDomain)
		{
			m_CookieCollection = cookieCollection;
			m_strDomain = strDomain;
			m_strPath = strPath;
		}

		public int SessionID
		{
			get
			{

				// Returns 0 when there is no cookie or no value.
				int iID = 0;

				//ID getter

				string strEncryptedSessionID = null;

				if (m_Context != null)
				{
					if (m_GetCookie("PrivitixSessionID") != null) // Entry exist
					{
						strEncryptedSessionID = m_GetCookie("PrivitixSessionID").Value;
					}
				}
				else if (m_CookieCollection != null)
				{
					if (m_CookieCollection["PrivitixSessionID"] != null) // Entry exist
					{
						strEncryptedSessionID = m_CookieCollection["PrivitixSessionID"].Value;
					}
				}

				if (!string.IsNullOrEmpty(strEncryptedSessionID))
				{
					iID = DAOBase.DecryptID(strEncryptedSessionID);
				}
				return iID;
			}
			set
			{
				//ID setter
				string strEncryptedSessionID = DAOBase.EncryptID(value);

				// Writes to the response cookies; the getter reads it back during this same request
				// while the request itself brought no such cookie.
				if (m_Context != null)
				{
					// Write to page cookie
					m_Context.Response.Cookies["PrivitixSessionID"].Value = strEncryptedSessionID;
				}
				else if (m_CookieCollection != null)
				{
					Cookie cookie = m_CookieCollection["PrivitixSessionID"];
					if (cookie == null)
					{
						cookie = new Cookie("PrivitixSessionID", strEncryptedSessionID, m_strPath, m_strDomain);
						m_CookieCollection.Add(cookie);
					}
					else
					{
						cookie.Value = strEncryptedSessionID;
					}
				}
			}
		}

		/// <summary>
		/// Only the HttpContext mode is supported; the setter throws if the object was built from a
		/// cookie collection.
		/// </summary>
		public int ApplicationID
		{
			get
			{
				int iApplicationID = 0;
				//ID getter
				if (m_Context != null)
				{
					if (m_GetCookie("PrivitixApplicationID") != null) //Entry exist
					{
						string strEncryptedApplicationID = m_GetCookie("PrivitixApplicationID").Value;
						if (!string.IsNullOrEmpty(strEncryptedApplicationID))
						{
							iApplicationID = (new DAOCrypto()).DecryptApplicationID(strEncryptedApplicationID);
						}
					}
				}

				return iApplicationID;
			}
			set
			{
				m_Context.Response.Cookies["PrivitixApplicationID"].Value = (new DAOCrypto()).EncryptApplicationID(value);
			}
		}

		/// <summary>
		/// Expiring a cookie a year back tells the browser to delete it; the HttpContext
		/// constructor is required.
		/// </summary>
		public void Clear()
		{
			if (m_Context.Response.Cookies["PrivitixSessionID"] != null)
			{
				m_Context.Response.Cookies["PrivitixSessionID"].Expires = DateTime.UtcNow.AddYears(-1);
			}
			if (m_Context.Response.Cookies["PrivitixApplicationID"] != null)
			{
				m_Context.Response.Cookies["PrivitixApplicationID"].Expires = DateTime.UtcNow.AddYears(-1);
			}
		}

		/// <summary>
		/// Setting it changes both cookies; reading it returns only the session cookie's expiry.
		/// </summary>
		public DateTime Expires
		{
			get
			{
				return m_Context.Response.Cookies["PrivitixSessionID"].Expires;
			}
			set
			{
				m_Context.Response.Cookies["PrivitixSessionID"].Expires = value;
				m_Context.Response.Cookies["PrivitixApplicationID"].Expires = value;
			}
        }

		/// <summary>
		/// The request's cookie, or else the one this response sets: as on ASP.NET, a cookie added to
		/// the response is read from the request that has none of that name.
		/// </summary>
		private HttpCookie m_GetCookie(string strName)
		{
			HttpCookie cookie = m_Context.Request.Cookies[strName];
			if (cookie == null && Array.IndexOf(m_Context.Response.Cookies.AllKeys, strName) >= 0)
			{
				cookie = m_Context.Response.Cookies[strName];
			}
			return cookie;
		}

		public static SessionCookie Get(HttpContext httpContext)
		{
			return new SessionCookie(httpContext);
		}
	}
}
