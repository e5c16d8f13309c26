using System.IO;
using System.Net;
using System.Text;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// JSON-RPC calls to the gateway's RPC listener (/comWelmeRel/rpc/&lt;namespace&gt;) as the generated proxies make
	/// them: named arguments, the session in the PrivitixSessionID cookie (that of the device user, logged in once, and
	/// again once another login has closed it: the administrators' privileges include the single login).
	/// </summary>
	internal static class ServiceRpc
	{
		private static string m_strCookie;
		private static Session m_session;

		public static string Url(string strPath)
		{
			return "http://127.0.0.1:" + GatewayFixture.HTTP_PUSH_PORT + "/comWelmeRel/" + strPath;
		}

		public static string Cookie
		{
			get
			{
				if (m_strCookie == null || m_session.Expires < System.DateTime.UtcNow)
				{
					int iApplicationID = DeviceUser.Application.ID;
					// The privileges that the application type gives its administrators, enabled in the existing
					// application as an upgrade of the type enables a new one (PrivilegeManager).
					PrivilegeManager privileges = new PrivilegeManager();
					foreach (Privilege privilege in privileges.GetPrivileges())
					{
						if (privilege.Tags != null && System.Array.IndexOf(privilege.Tags, "_Administrator") >= 0)
						{
							privileges.EnablePrivilegeForAllApplications(privilege, typeof(VehicleTracker.VehicleTrackerApplication).FullName);
						}
					}
					m_session = new Privitix.Directory.AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", iApplicationID);
					m_strCookie = new DAOCrypto().EncryptSessionID(m_session.ID);
				}
				return m_strCookie;
			}
		}

		/// <summary>Calls a method; strParams is the JSON object of its arguments without appId, which is added.</summary>
		public static JsonObject Call(string strNamespace, string strMethod, string strParams)
		{
			return Call(strNamespace, strMethod, strParams, Cookie);
		}

		public static JsonObject Call(string strNamespace, string strMethod, string strParams, string strCookie)
		{
			string strArgs = "{\"appId\":" + DeviceUser.Application.ID + (strParams.Trim() == "{}" ? "}" : "," + strParams.Trim().Substring(1));
			return (JsonObject)JsonConvert.Import(Post(strNamespace, "application/json", "{\"id\":1,\"method\":\"" + strMethod + "\",\"params\":" + strArgs + "}", strCookie));
		}

		/// <summary>The result of a call that must succeed, as JSON text.</summary>
		public static string Result(string strNamespace, string strMethod, string strParams)
		{
			JsonObject response = Call(strNamespace, strMethod, strParams);
			Xunit.Assert.True(response["error"] == null, strNamespace + "." + strMethod + ": " + JsonConvert.ExportToString(response["error"]));
			return JsonConvert.ExportToString(response["result"]);
		}

		/// <summary>A file export: the file that a FileExportRpcHandler's method writes.</summary>
		public static string Export(string strNamespace, string strMethod, string strParams)
		{
			string strArgs = "{\"appId\":" + DeviceUser.Application.ID + "," + strParams.Trim().Substring(1);
			return Post(strNamespace, "application/json", "{\"id\":1,\"method\":\"" + strMethod + "\",\"params\":" + strArgs + "}", Cookie);
		}

		/// <summary>A file upload to a FileImportRpcHandler: a multipart form with its fields and one file.</summary>
		public static string Upload(string strNamespace, string strFields, string strFileName, string strContent)
		{
			string strBoundary = "----g17" + System.Guid.NewGuid().ToString("N");
			StringBuilder body = new StringBuilder();
			foreach (string strField in (strFields + "&appId=" + DeviceUser.Application.ID).Split('&'))
			{
				string[] arrPair = strField.Split('=');
				body.Append("--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"" + arrPair[0] + "\"\r\n\r\n" + arrPair[1] + "\r\n");
			}
			body.Append("--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + strFileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + strContent + "\r\n--" + strBoundary + "--\r\n");
			return Post(strNamespace, "multipart/form-data; boundary=" + strBoundary, body.ToString(), Cookie);
		}

		public static string Post(string strNamespace, string strContentType, string strBody, string strCookie)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url("rpc/" + strNamespace));
			request.Method = "POST";
			request.ContentType = strContentType;
			if (strCookie != null)
			{
				request.Headers.Add("Cookie", "PrivitixSessionID=" + strCookie);
			}
			byte[] arrBody = Encoding.UTF8.GetBytes(strBody);
			using (Stream body = request.GetRequestStream())
			{
				body.Write(arrBody, 0, arrBody.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
