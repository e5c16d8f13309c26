/*
 * Implements the service-side operations behind the RPC handler: list, load, save and delete
 * stored scripts, run a script text on demand, and list exposable templates. Every operation first
 * gets the session for the application and asserts editing privileges. Most failures are logged
 * with the exception type and rethrown. Save and delete change the stored script and its editor
 * contexts in one transaction, then clear the cached script reader so later reads see the change.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Web;
using Privitix.Web.Services;
using WelmeRel.Online.Scripting;
using Jayrock.JsonRpc;

namespace WelmeRel.WebServiceScript.Service
{
	public class WebServiceScriptFacade : ServiceFacadeBase
	{
		readonly int _iSessionID;
		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		public WebServiceScriptFacade(int iSessionID)
		{
			_iSessionID = iSessionID;
		}

		protected override int GetSessionID
		{
			get
			{
				return _iSessionID;
			}
		}

		public IEnumerable<WebServiceScriptBag> GetServiceScripts(int iApplicationID, int iScriptAppID)
		{			
			var session = GetSession(iApplicationID);
			// This is the only operation that also names the "_EditScriptApp" privilege.
			session.AssertApplicationPrivileges("_EditWebServiceScript", "_EditScriptApp");	
			
			try
			{
				return new WebServiceScriptReader().GetByApplicationAndScriptApp(iApplicationID, iScriptAppID);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				throw;
			}
		}

		public WebServiceScriptBag GetServiceScript(int iApplicationID, int iServiceScriptID)
		{
			var session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditWebServiceScript");
			try
			{
				var writer = new WebServiceScriptWriter();
				writer.LoadByID(iServiceScriptID, iApplicationID);
				var bag = writer.ToBag();
				// Attaches the saved editor context for this script to the returned bag.
				bag.ScriptEditorContext = new ScriptEditorContextManager().Load(bag);
				return bag;
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				throw;
			}
			
		}

		public void DeleteServiceScript(int iApplicationID, int iServiceScriptID)
		{
			var session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditWebServiceScript");
			try
			{
				using (var tran = new AutoTransaction())
				{
					var writer = new WebServiceScriptWriter();
					writer.LoadByID(iServiceScriptID, iApplicationID);
					// The bag is taken before Remove, so the record's data is still available for
					// deleting the editor contexts afterwards.
					var bag = writer.ToBag();
					writer.Remove();
					writer.Update();

					var scriptEditorContextManager = new ScriptEditorContextManager();
					scriptEditorContextManager.DeleteContextsForAllUsers(bag);
					tran.Commit();
				}
				// Runs only after the using block has closed the transaction, and only if no
				// exception was thrown.
				m_ClearServiceScriptCache();
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				throw;
			}
		}

		public void SaveServiceScript(int iApplicationID, WebServiceScriptSaveBag bag)
		{
			var session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditWebServiceScript");
			try
			{
				using (var tran = new AutoTransaction())
				{
					var writer = new WebServiceScriptWriter();
					// An ID of zero or less creates a new record in this application. A positive
					// ID loads the existing record within this application, and its application ID
					// is left unchanged.
					if (bag.ID > 0)
						writer.LoadByID(bag.ID, iApplicationID);
					else
						writer.ApplicationID = iApplicationID;

					writer.Name = bag.Name;
					writer.Script = bag.Script;
					writer.Enabled = bag.Enabled;
					writer.ScriptAppID = bag.ScriptAppID;

					writer.Update();    
					// Read back after Update, so the editor context is saved against the record as
					// it was just stored.
					var saveBag = writer.ToBag();

					var scriptEditorContextManager = new ScriptEditorContextManager();
					scriptEditorContextManager.Save(saveBag, bag.ScriptEditorContext);
					tran.Commit();
				}

				m_ClearServiceScriptCache();
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				throw;
			}
		}

		public WebServiceScriptRunResult RunServiceScript(int iApplicationID, string strScript, bool bUseCurrentSession, string strQuery, string strRequestBody, int iScriptAppID)
		{
			// Unlike the other operations, this one performs the privilege check inside the try
			// block, so a privilege failure here is also logged.
			try
			{
				var session = GetSession(iApplicationID);
				session.AssertApplicationPrivileges("_EditWebServiceScript");

				// The limit comes from the site setting, with a default of 1500. With that
				// default, a script of 1501 characters throws InvalidOperationException, which the
				// outer catch logs and rethrows.
				var maxScriptLength = (int)(SettingsManager.GetSiteSettings().GetValue(
					"WebServiceScriptMaxLength",
					typeof (SiteSettings).FullName,
					typeof (int), 1500));
				if (strScript.Length > maxScriptLength)
				{
					var ex = "Script is too long. Character limit: " + maxScriptLength;
					throw new InvalidOperationException(ex);
				}

				// The script runs as an unsaved, enabled bag with ID 0 and an empty name.
				var bag = new WebServiceScriptBag(0, "", iApplicationID, strScript, true, iScriptAppID);
				var logger = new EditorScriptLogger();

				var eval = new WebServiceScriptEvaluator();
				eval.SetScriptLogger(logger);
				// Any exception raised while running the script is returned inside the result
				// instead of thrown. That result carries the logger output and whatever response
				// the evaluator had produced so far.
				try
				{
					// One choice decides how the script authenticates. With bUseCurrentSession it
					// uses the caller's own session; otherwise it uses basic application auth,
					// passing the caller's source address, or an empty string when that is null.
					WebServiceScriptAuth auth = null;
					if (bUseCurrentSession)
						auth = new WebServiceScriptAuthOverride(session);
					else
					{
						var userHostName = (RpcHttpContext.Current.SourceAddress == null)
							                   ? string.Empty
							                   : RpcHttpContext.Current.SourceAddress;
						auth = new WebServiceScriptAuthBasic(iApplicationID, userHostName);
					}

					eval.Run(bag, new HttpListenerRequestExposable(strQuery, strRequestBody), auth);

					return new WebServiceScriptRunResult(logger, eval.CurrentResponse);
				}
				catch (System.Exception e)
				{
					return new WebServiceScriptRunResult(logger, eval.CurrentResponse, e);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				throw;
			}
		}

		public ExposedItemInfo[] GetExposableTemplates(int iApplicationID)
		{
			var session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditWebServiceScript");

			return new WebServiceScriptEvaluator().GetEditorInfo();
		}



		void m_ClearServiceScriptCache()
		{
			CachedWebServiceScriptReader.ClearCache();
		}

		[Serialize]
		public class WebServiceScriptSaveBag : ViewBag
		{
			[Serialize("id")]
			public int ID { get; set; }
			/// <summary>
			/// Client-side validation requires a name of at most 255 characters made only of ASCII
			/// letters and digits. For example, "Orders2" passes and "my-script" fails.
			/// </summary>
			[Privitix.Validation.Client.Required]
			[Privitix.Validation.Client.MaxLength(255)]
			[Privitix.Validation.Client.RegExp("The name can only contain English letters and numbers", @"^[a-zA-Z0-9]+$")]
			[Serialize]
			public String Name { get; set; }
			[Privitix.Validation.Client.Required]
			[Serialize]
			public String Script { get; set; }
			[Serialize]
			public bool Enabled { get; set; }
			[Serialize]
			public string ScriptEditorContext { get; set; }
			[Serialize]
			public int ScriptAppID { get; set; }
		}
	}

	[Serialize]
	public class WebServiceScriptRunResult : ScriptRunResult
	{
		/// <summary>
		/// This stays null when no response was given, and ResponseBody then serializes as an empty
		/// string.
		/// </summary>
		HttpListenerResponseExposable m_response = null;
	
		public WebServiceScriptRunResult(EditorScriptLogger logger, HttpListenerResponseExposable response) : base(logger)
		{
			m_response = response;
		}

		public WebServiceScriptRunResult(EditorScriptLogger logger, HttpListenerResponseExposable response, System.Exception ex) : base(logger, ex)
		{
			m_response = response;
		}		

		[Serialize]
		public String ResponseBody { get { return m_response == null ? String.Empty : m_response.body; } }	
	}
}
