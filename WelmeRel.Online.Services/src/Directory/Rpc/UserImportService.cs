/*
 * Imports users from an uploaded file into an application. ProcessFileForm reads appId and the
 * optional updateUserData from the form, then authenticates the session for that app. It requires
 * the _BatchImportUsers privilege and checks that a file was sent and that the userType template
 * exists. It then copies the first file's bytes into a MemoryStream and passes it to
 * UserImportManager.Process, whose result is returned. A static lock lets only one import run at a
 * time, and a competing upload fails with a localized message.
 */
using static Privitix.Web.HttpMultipartFormParser;
using System;
using System.IO;
using System.Threading;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Threading;
using Privitix.Web;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Http.Rpc;
using NLog;

namespace WelmeRel.Online.Services.Directory.Rpc
{
	[Loadable(Description = "UserImport Service")]
	public class UserImportService : FileImportRpcHandler
	{
		private static readonly Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Static, so the lock is shared by every instance of this service in the process.
		/// </summary>
		private static readonly object ms_Pending = new object();

		override public string Namespace
		{
			get
			{
				return "UserImport";
			}
		}

		[Serialize]
		public struct JsonResponse
		{
			[Serialize] public String Message;
			[Serialize] public String ErrorMessage;
			[Serialize] public String Detail;
			[Serialize] public String[] Rejected;

			/// <summary>
			/// Lets a JsonResponse be used wherever a String is expected, producing its JSON text.
			/// </summary>
			public static implicit operator String( JsonResponse self )
			{
				return Json.ToJson( self );
			}

		}

		protected override object ProcessFileForm(HttpForm form)
		{
			try
			{
				// A zero timeout means a second upload does not wait for the lock; it gets a
				// LockTimeoutException, handled below.
				using (TimedLock.Lock(ms_Pending,0,"UserImport.ProcessRequest"))
				{

					/* Read application and options */
					int appId = Convert.ToInt32(form.Parameters["appId"]);
					// Stays false when the form omits the key. Convert.ToBoolean accepts "true" or
					// "false" text in any case and throws on other text.
					Boolean updateUserData = false;
					if (form.Parameters.ContainsKey("updateUserData"))
					{
						updateUserData = Convert.ToBoolean(form.Parameters["updateUserData"]);
					}

					/* Check if session is valid */
					Session session = new AuthenticationManager().Authenticate((int)SessionID, "", appId);

					/* Check if user is allowed to add new users */
					session.AssertApplicationPrivileges("_BatchImportUsers");

					/* Check if we have a file to process */
					if (form.Files.Count == 0)
						throw new Exception(Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["No file found."]);


					/* Check if user type is valid and get userapp template to user bag template */
					int userTypeId = Convert.ToInt32(form.Parameters["userType"]);
					var userTypeReader = new UserTemplateReader();
					UserTemplateBag userTypeBag = userTypeReader.GetUserTemplatesByID(userTypeId);
					if (userTypeBag == null)
						throw new Exception(Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["User Type was not found"]);

					/* Process File */
					HttpForm.HttpFile file = form.Files[0];
					// Only the first uploaded file is read; any further files in the form are left
					// untouched.
					using (MemoryStream mr = new MemoryStream())
					{
						mr.Write(file.FileContents, 0, file.FileContents.Length);
						// Write leaves the position at the end, so without rewinding the import
						// manager would start reading at end of stream.
						mr.Position = 0; //Reset position	
						var impManager = new UserImportManager(mr, userTypeBag, session);
						var response = impManager.Process(updateUserData);
						return response;
					}
				}
			}
			catch(LockTimeoutException)
			{
				// Only lock timeouts are translated here; authentication, privilege and import
				// failures propagate unchanged.
				string errorMessage = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["ERROR: Multiple file uploads not permitted. Please wait and try later. {0}"];
				throw new Exception(errorMessage);
			}
		}
	}
}
