/*
 * Handles an HTTP upload that imports users from a posted file into one application.
 * ProcessRequest takes a process-wide lock and authenticates the session from the request's appId.
 * It then checks the batch-import privilege, the request size, that a file is present and that
 * userType names an existing template. After that it hands the first file's stream, the template
 * and the session to UserImportManager inside a DAO round trip. Every outcome, rejections
 * included, is written as a JsonResponse in JSON text, and the request is then completed.
 */
using Privitix.Json.Rpc;
using System;
using System.Web.Configuration;
using System.Web;
using NLog;
using WelmeRel.Online.Directory;

using Privitix.Serialization;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Threading;
using Privitix.Web;

namespace WelmeRel.Admin.Service
{
	/// <summary>
	/// Summary description for UserImport
	/// </summary>
	public class UserImport : IHttpHandler
	{
		NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
		private static object ms_Pending = new object(); // Program wide lock to verify that user import not running more than once at the same time.

		public void ProcessRequest (HttpContext context)
		{
			try
			{
				// The zero timeout means a second upload arriving while one is running does not
				// wait; the LockTimeoutException catch at the bottom answers it instead. Leaving
				// the using block releases the lock on every return inside it.
				using (TimedLock.Lock( ms_Pending, 0, "UserImport.ProcessRequest" ))
				{
					context.Response.ContentType = "text/html; charset=UTF-8";
					string strApplicationID = context.Request["appId"];
					// Convert.ToInt32 gives 0 for a missing appId, and throws FormatException for
					// non-numeric text, which leaves ProcessRequest through the outer finally.
					int iApplicationID      = Convert.ToInt32(strApplicationID);

					Session session = GetSession( iApplicationID );

					string strError         = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["ERROR"];

					try
					{
						// When the privilege is missing, the reply joins the localized error word
						// and the exception message, and nothing more is read from the request.
						session.AssertApplicationPrivileges( "_BatchImportUsers" );
					}
					catch (AuthorizationException ae)
					{
						JsonResponse json = new JsonResponse();
						json.ErrorMessage = strError + ": " + ae.Message;
						context.Response.Write( json );
						m_nlog.Error( "AuthorizationException during user import." );
						context.ApplicationInstance.CompleteRequest ();
						return;
					}

					HttpRuntimeSection section = context.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
					// MaxRequestLength is in kilobytes; the limit is set 100 KB below it and
					// converted to bytes. With the default 4096 KB: (4096 - 100) * 1024 =
					// 4,091,904 bytes, which the message below reports as 4,091,904 / 1024 / 1000
					// = 3.996, rounded to 4.0 MB.
					int iMaxRequestLength      = (section.MaxRequestLength - 100) *1024;

					// ContentLength counts the whole request body, not only the file.
					if (context.Request.ContentLength > iMaxRequestLength)
					{
						JsonResponse json	  = new JsonResponse();
						string strFormat      = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["File size too large. Maximum allowed size is {0}{1}"];
						json.ErrorMessage     = strError + ": " + string.Format(strFormat, Math.Round(iMaxRequestLength /1024.0 / 1000.0, 1), " MB");
						context.Response.Write( json );
						m_nlog.Error( "File size too large during user import.");
						context.ApplicationInstance.CompleteRequest ();
						return;
					}
					
					if (context.Request.Files.Count == 0)
					{
						JsonResponse json	  = new JsonResponse();
						string strFormat      = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["No file found."];
						json.ErrorMessage     = strError + ": " + strFormat;
						context.Response.Write( json );
						m_nlog.Error( "No file found during User import");
						context.ApplicationInstance.CompleteRequest ();
						return;
					}

					UserTemplateBag userTemplate;
					try
					{
						// A missing userType makes int.Parse throw ArgumentNullException, handled
						// by the first catch; non-numeric or out-of-range text throws
						// FormatException or OverflowException, which fall to the general catch.
						int iUserType = int.Parse( context.Request["userType"] );
						UserTemplateReader userTemplateReader = new UserTemplateReader();
						userTemplate = userTemplateReader.GetUserTemplatesByID( iUserType );
						if (userTemplate == null)
						{
							JsonResponse json = new JsonResponse();
							string strFormat = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["User Type was not found"];
							json.ErrorMessage = strError + ": " + strFormat;
							context.Response.Write( json );
							m_nlog.Error( "User Type was not found during user import." );
							context.ApplicationInstance.CompleteRequest ();
							return;
						}
					}
					catch (ArgumentNullException ane)
					{
						JsonResponse json = new JsonResponse();
						string strFormat = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["User Type cannot be null"];
						// These two parse-failure messages have no localized error prefix and
						// append the exception text after a space.
						json.ErrorMessage = strFormat + " " + ane.Message;
						context.Response.Write( json );
						m_nlog.Error( "User Type cannot be null during users import: " + ane.Message );
						context.ApplicationInstance.CompleteRequest ();
						return;
					}
					catch (Exception x)
					{
						JsonResponse json = new JsonResponse(); //This is the response to the webbrowser, so use the webbrowser language
						string strFormat = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Failed parsing User Type during user import"];
						json.ErrorMessage = strFormat + " " + x.Message;
						context.Response.Write( json );
						m_nlog.Error( "Failed parsing User Type during user import: " + x.Message );
						context.ApplicationInstance.CompleteRequest ();
						return;
					}

					// Only the first posted file is imported; other files in the same request are
					// ignored.
					HttpPostedFile apostedFile = context.Request.Files[0];
					string strFileName = apostedFile.FileName;
					m_nlog.Info( "Importing Users from file: {0}", strFileName );

					// Opens a round trip on the default DAO pool; the finally below ends it,
					// tagged with this handler's type name, whether Process succeeds or throws.
					DAOFactory.StartRoundTrip( DAOFactory.PoolID.Default );
					try
					{
						//results
						UserImportManager UserImportManager = new UserImportManager (apostedFile.InputStream, userTemplate, session);
						// The manager builds the whole JsonResponse, so the wording of a finished
						// import is decided there.
						JsonResponse json = UserImportManager.Process ();

						context.Response.Write( json );
						// Runs only after the import's response has been written; the failure path
						// skips it.
						AuthenticationManager.Clear();
					}
					catch (Exception x)
					{
						m_nlog.ErrorException( "User Importing failed: {0}", x );
						string strFormat      = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["User Importing failed: {0}"];
						JsonResponse json     = new JsonResponse();
						json.ErrorMessage     = string.Format(strFormat, x.Message);
						context.Response.Write( json );
					}
					finally
					{
						DAOFactory.EndRoundTrip( this.GetType().ToString() );
					}
					// Reached after both the success and failure paths of the import, because that
					// catch does not return.
					context.ApplicationInstance.CompleteRequest ();
				}
			}
			catch (LockTimeoutException lte)
			{
				m_nlog.ErrorException( "User Importing failed: {0}", lte );
				context.Response.ContentType = "text/html; charset=UTF-8";
				JsonResponse json     = new JsonResponse();
				Session session       = GetSession( Convert.ToInt32( context.Request["appId"] ) );
				string strFormat      = session.Locale.Lang["VehicleTracker"].Server["ERROR: Multiple file uploads not permitted. Please wait and try later. {0}"];
				json.ErrorMessage     = string.Format(strFormat, lte.Message);
				context.Response.Write( json );
				context.ApplicationInstance.CompleteRequest ();
			}
			finally
			{
				// Ends the session round trip set up by GetSession on every path.
				Privitix.Directory.Session.EndSessionRoundTrip();
			}
		}

		/// <summary>
		/// False makes ASP.NET create a new handler per request, so m_nlog belongs to one request,
		/// while the static ms_Pending is the only state shared by concurrent requests.
		/// </summary>
		public bool IsReusable {
			get {
				return false;
			}
		}

		/// <summary>
		/// Authenticates the current session cookie for the application and returns the session.
		/// </summary>
		/// <param name="iApplicationID"></param>
		/// <returns></returns>
		public Session GetSession(int iApplicationID)
		{
			// The session ID comes from the cookie of HttpContext.Current, not from a context
			// passed in.
			int iSessionID = SessionCookie.Get(HttpContext.Current).SessionID;
			AuthenticationManager am = new AuthenticationManager();
			// Authenticates with the client's host address and the requested application; the
			// resulting session is then read back from the static CurrentSession.
			am.Authenticate( iSessionID, (HttpContext.Current == null) ? string.Empty : HttpContext.Current.Request.UserHostAddress, iApplicationID );
			return Privitix.Directory.Session.CurrentSession;
		}

		/// <summary>
		/// Wire format of every reply from this handler; each field marked Serialize becomes a JSON
		/// member, and fields left unset stay null.
		/// </summary>
		[Serialize]
		public struct JsonResponse
		{
			[Serialize]
			public string Message;
			[Serialize]
			public string ErrorMessage;
			[Serialize] 
			public string Detail;
			[Serialize]
			public string[] Rejected;

			/// <summary>
			/// Because string converts to object but not back, overload resolution picks
			/// Response.Write(string), so this operator turns each response into JSON text when
			/// written.
			/// </summary>
			public static implicit operator string(JsonResponse self)
			{
				return Json.ToJson( self );
			}
		}
	}
}
