/*
 * Provides privilege-checked operations to list, load, save, delete and test-run the web service
 * scripts of one application. Each public method first gets the session for the application id and
 * asserts the "_EditWebServiceScript" privilege. Most work then runs in a try block that logs the
 * exception type through NLog and rethrows. Save and delete write the script and its editor
 * contexts inside one AutoTransaction, and only after commit clear the local reader cache and send
 * a clear-cache command to the NMEA side. A test run evaluates an unsaved script against a request
 * built from strings and returns its log, response and any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Privitix.DAO;
using Privitix.Directory;
using Privitix.Scripting;
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web;
using Privitix.Web.Services;

using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Scripting;

using NLog;

namespace WelmeRel.WebServiceScript.Service
{   
    /// <summary>
    /// Holds no instance state of its own: every method builds fresh readers, writers, managers and
    /// evaluators per call, so calls share only the static logger and the caches cleared after
    /// writes.
    /// </summary>
    public abstract class WebServiceScriptFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Static and shared by all instances; used both for rethrown failures and for the
        /// swallowed NMEA cache-clear failure.
        /// </summary>
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Get all service scripts for the given application
        /// </summary>
        /// <param name="iApplicationID">The application id</param>
        /// <returns></returns>
        public IEnumerable<WebServiceScriptBag> GetServiceScripts(int iApplicationID)
        {
            // The session lookup and privilege check sit outside the try block here, so their
            // failures propagate without being logged by this method.
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges(new string[] { "_EditWebServiceScript" });
            
            try
            {
                // If the reader returns a lazily produced sequence, exceptions raised later while
                // the caller enumerates it fall outside this catch.
                return new WebServiceScriptReader().GetByApplication(iApplicationID);
            }
            catch (Exception ex)
            {
                // Logs with the exception's type name as the message; the bare throw then keeps
                // the original stack trace.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Get the service script for the given id
        /// </summary>
        /// <param name="iApplicationID">The application id</param>
        /// <param name="iServiceScriptID">The service script id</param>
        /// <returns></returns>
        public WebServiceScriptBag GetServiceScript(int iApplicationID, int iServiceScriptID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges(new string[] { "_EditWebServiceScript" });
            
            try
            {
                // The writer loads the single record by script id and application id and converts
                // it to a bag.
                WebServiceScriptWriter service = new WebServiceScriptWriter();
                service.LoadByID(iServiceScriptID, iApplicationID);
                WebServiceScriptBag bag = service.ToBag();

                ScriptEditorContextManager manager = new ScriptEditorContextManager();
                // Attaches the stored editor context for this script to the bag before it is
                // returned.
                bag.ScriptEditorContext = manager.Load(bag);
                
                return bag;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Delete a service script with the given id
        /// </summary>
        /// <param name="iApplicationID">The application id</param>
        /// <param name="iServiceScriptID">The service script id</param>
        public void DeleteServiceScript(int iApplicationID, int iServiceScriptID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges(new string[] { "_EditWebServiceScript" });
            
            try
            {
                // Loading, removal and context deletion share one transaction, and Commit is
                // reached only when every step has succeeded.
                using( AutoTransaction transaction = new AutoTransaction() )
                {
                    WebServiceScriptWriter service = new WebServiceScriptWriter();
                    service.LoadByID(iServiceScriptID, iApplicationID);

                    // The bag is taken before Remove so the container describing the script is
                    // still available for deleting its editor contexts afterwards.
                    IScriptContainer scriptContainer = service.ToBag();

                    service.Remove();
                    service.Update();

                    // Remove references to script
                    //
                    ScriptEditorContextManager manager = new ScriptEditorContextManager();
                    // Contexts are deleted for every user, not only the caller, since all of them
                    // refer to the removed script.
                    manager.DeleteContextsForAllUsers(scriptContainer);

                    transaction.Commit();
                }
                // Runs after the transaction block, so caches are cleared only once the deletion
                // has committed.
                m_ClearServiceScriptCache();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Save a service script with the given id.
        /// If the id=0, a new service script is created.
        /// Otherwise, the service script with the given id is changed.
        /// </summary>
        /// <param name="iApplicationID">The application id</param>
        /// <param name="bag">The service script data</param>
        public void SaveServiceScript(int iApplicationID, WebServiceScriptSaveBag bag)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges(new string[] { "_EditWebServiceScript" });
            
            try
            {
                // The script update and the editor-context save share this transaction.
                using( AutoTransaction transaction = new AutoTransaction() )
                {
                    WebServiceScriptWriter service = new WebServiceScriptWriter();
                    
                    // Edit existing script
                    //
                    if( bag.ID > 0 )
                    {
                        // An ID above zero loads the existing record for this application. Zero or
                        // less leaves the writer new with only ApplicationID set, so ID 0 creates
                        // a script and ID 7 edits script 7.
                        service.LoadByID(bag.ID, iApplicationID);
                    }
                    else
                    {
                        service.ApplicationID = iApplicationID;
                    }

                    // Name, Script and Enabled are copied unconditionally, so every save
                    // overwrites all three fields.
                    service.Name = bag.Name;
                    service.Script = bag.Script;
                    service.Enabled = bag.Enabled;
                    service.Update();

                     // Save script editor context
                    //
                    IScriptContainer scriptContainer = service.ToBag();
                    // The container is built after Update, so the editor context is saved against
                    // the record as just written.
                    ScriptEditorContextManager manager = new ScriptEditorContextManager();
                    manager.Save(scriptContainer, bag.ScriptEditorContext);

                    // Commit is called only after both the script and its editor context were
                    // written without an exception.
                    transaction.Commit();
                }
                
                m_ClearServiceScriptCache();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Run a script without saving it first.
        /// </summary>
        /// <param name="iApplicationID">The application id</param>
        /// <param name="strScript">The script</param>
        /// <returns>Script run result, containing log data, and if any exceptions were caught</returns>
        public WebServiceScriptRunResult RunServiceScript(int iApplicationID, string strScript, bool bUseCurrentSession, string strQuery, string strRequestBody)
        {
            // Unlike the other methods, the session lookup and privilege check are inside the
            // outer try, so their failures are logged before being rethrown.
            try
            {
                Session session = GetSession(iApplicationID);

                session.AssertApplicationPrivileges(new string[] { "_EditWebServiceScript" });
                
                // The maximum length comes from the WebServiceScriptMaxLength site setting, with
                // 1500 passed as the default; with that value a 1501-character script is rejected.
                int iMaxLengthOfScript = (int)SettingsManager.GetSiteSettings().GetValue("WebServiceScriptMaxLength", typeof(SiteSettings).FullName, typeof(int), 1500);
                
                if ( strScript.Length > iMaxLengthOfScript )
                {
                    string strMessage = "Script is too long. Character limit: " + iMaxLengthOfScript.ToString();
                    // Thrown inside the outer try, so a too-long script is logged and rethrown to
                    // the caller rather than returned as a run result.
                    throw new InvalidOperationException(strMessage);
                }
                
                // Wraps the unsaved script in a transient bag so it can be evaluated without being
                // stored.
                WebServiceScriptBag bag = new WebServiceScriptBag(0, "", iApplicationID, strScript, true);
                // The logger collects the script's output so it can go into the run result on both
                // success and failure.
                EditorScriptLogger logger = new EditorScriptLogger();

                WebServiceScriptEvaluator evaluator = new WebServiceScriptEvaluator();
                evaluator.SetScriptLogger(logger);

                // Any exception from building the auth object or running the script is captured in
                // the result rather than thrown, so the editor still sees the partial log and
                // response.
                try
                {
                    WebServiceScriptAuth auth = null;

                    // When true the script runs with the editor's own session. Otherwise it uses
                    // basic auth for the application and the caller's IP, which is empty outside
                    // an HTTP request.
                    if( bUseCurrentSession )
                    {
                        auth = new WebServiceScriptAuthOverride(session);
                    }
                    else
                    {
                        string clientIp = (HttpContext.Current == null) ? string.Empty : HttpContext.Current.Request.UserHostAddress;
                        auth = new WebServiceScriptAuthBasic(iApplicationID, clientIp);
                    }

                    // The query and request body strings are wrapped as the request object passed
                    // to the script.
                    evaluator.Run(bag, new HttpListenerRequestExposable(strQuery, strRequestBody), auth);

                    return new WebServiceScriptRunResult(logger, evaluator.CurrentResponse);
                }
                catch (Exception ex)
                {
                    // CurrentResponse holds whatever the evaluator had as its response when the
                    // failure occurred, and it is returned together with the exception.
                    return new WebServiceScriptRunResult(logger, evaluator.CurrentResponse, ex);
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Get exposable templates for the script editor.
        /// </summary>
        /// <param name="iApplicationID">The application id</param>
        /// <returns></returns>
        public WelmeRel.Online.Scripting.ExposedItemInfo[] GetExposableTemplates(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges(new string[] { "_EditWebServiceScript" });

            WebServiceScriptEvaluator evaluator = new WebServiceScriptEvaluator();
            // No application data is needed here; GetEditorInfo is called with an empty argument
            // array.
            return evaluator.GetEditorInfo(new object[0]);
        }

        /// <summary>Clear the cache (in .NET and NMEA)</summary>
        private void m_ClearServiceScriptCache()
        {
            // Clear cache in .NET
            CachedWebServiceScriptReader.ClearCache();

            // Clear cache in NMEA
            //
            try
            {
                // The local cache is cleared above, outside this try, so a local failure
                // propagates. This builds a ClearCache command for the cached reader type to send
                // to the NMEA server.
                Privitix.Nmea.Command.Cache cache
                    = new Privitix.Nmea.Command.Cache(
                        new CachedWebServiceScriptReader(),
                        Privitix.Nmea.Command.ICacheAction.ClearCache,
                        null);
                m_SendCommandTrusted(cache);
            }
            catch (Exception ex)
            {
                // NMEA failures are logged and swallowed, so a save or delete that already
                // committed does not fail only because the remote cache could not be cleared.
                m_nlog.Error("Could not clear NMEA side cache of service scripts: ");
                m_nlog.ErrorException(ex.GetType().FullName, ex);
            }
        }
        
        /// <summary>
        /// Opens a trusted connection for a single command, sends it, disconnects and returns the
        /// server's reply; the cache-clear caller ignores the reply.
        /// </summary>
        private Privitix.Nmea.Command.GenericCmd m_SendCommandTrusted(Privitix.Nmea.FRCMD cmd)
        {
            Privitix.Nmea.Command.GenericCmd resultCmd = null;

            try
            {
                WelmeRelClientTrust commandClient = new WelmeRelClientTrust();

                commandClient.ConnectTrusted();
                resultCmd = commandClient.CmdToServer(cmd);
                commandClient.Disconnect();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw ex;
            }

            return resultCmd;
        }
        
        /// <summary>
        /// Bag for saving a service script
        /// </summary>
        [Serialize]
        public class WebServiceScriptSaveBag : ViewBag
        {
            /// <summary>
            /// With the default ID of 0, SaveServiceScript creates a new script instead of editing
            /// one.
            /// </summary>
            int m_iID;
            string m_strName;
            string m_strScript;
            /// <summary>
            /// A bag whose Enabled is never set saves the script disabled.
            /// </summary>
            bool m_bEnabled = false;

            /// <summary>
            /// Carried as a string and handed unchanged to ScriptEditorContextManager.Save.
            /// </summary>
            string m_strScriptEditorContext;

            /// <summary>
            /// The id
            /// </summary>
            [Serialize( "id" )]
            public int ID
            {
                get { return m_iID; }
                set { m_iID = value; }
            }

            /// <summary>
            /// The name
            /// </summary>
            [MaxLength( 255 ), RegExp("The name can only contain English letters and numbers", "^[a-zA-Z0-9]+$"), Required()]
            [Serialize()]
            public string Name
            {
                // Per its attributes Name is required, at most 255 characters, and only ASCII
                // letters and digits, so "Orders2" passes but "order-list" does not.
                get { return m_strName; }
                set { m_strName = value; }
            }

            /// <summary>
            /// The script
            /// </summary>
            [Serialize()]
            [Required()]
            public string Script
            {
                get { return m_strScript; }
                set { m_strScript = value; }
            }

            /// <summary>
            /// Determines if the script is enabled
            /// </summary>
            [Serialize()]
            public bool Enabled
            {
                get { return m_bEnabled; }
                set { m_bEnabled = value; }
            }

            /// <summary>
            /// Script editor context containing open tabs etc...
            /// </summary>
            [Serialize()]
            public string ScriptEditorContext
            {
                get { return m_strScriptEditorContext; }
                set { m_strScriptEditorContext = value; }
            }
        }
    }
}
