/*
 * Streams a script app to the client as a downloadable XML file through a JSON-RPC export handler.
 * The single RPC method first requires the "_EditScriptApp" privilege in the session for the given
 * application. It then loads the script app and refuses it unless it belongs to that same
 * application. Last, it sets the download file name and writes the template export straight into
 * the response output stream.
 */
using System;
using System.Web;
using Jayrock.JsonRpc;
using Privitix.Directory;
using WelmeRel.Online.Net.Http.Rpc;
using System.Net;
using WelmeRel.Online.Scripting;
using Privitix.Templating;

namespace WelmeRel.AppScript.Service
{
    [Privitix.Reflection.Loadable]    
    public class AppScriptExporter : FileExportRpcHandler
    {
        #region Member variables
            AppScriptFacade m_facade = null;
        #endregion

        #region Properties
            /// <summary>
            /// The facade is created on first access from the handler's SessionID and cached in
            /// m_facade, so later calls in the same request share it.
            /// </summary>
            AppScriptFacade Facade { get { return m_facade ?? (m_facade = new AppScriptFacade((int)SessionID)); } }

            public override string Namespace { get { return "AppScriptExporter"; } }
        #endregion

        #region AppScriptExporter_Members

            [JsonRpcMethod]
            public void ExportScriptApp(int appId, int iScriptAppID)
            {
                Session sess = Facade.GetSession(appId);
                if (!sess.CheckApplicationPrivilege("_EditScriptApp"))
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
                        "You have insufficient rights to perform this operation", 
                        Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                ScriptApp app = new ScriptApp();
                app.LoadByID(iScriptAppID);

                // The privilege was checked only for appId, so a script app owned by another
                // application is rejected with the same authorization error rather than exported.
                if (app.ApplicationID != appId)
                {
                    throw new Privitix.Directory.Security.AuthorizationException(
    "You have insufficient rights to perform this operation",
    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                TemplateExporter me = new TemplateExporter(app);
                // The Content-Disposition header is added before Export writes any body bytes,
                // because response headers cannot be changed once output has started.
                SetFilename(Context.Response, app.Name + ".xml");
                me.Export(OutputStream, TemplateType.Normal);
            }

        protected void SetFilename(HttpListenerResponse response, string strFileName)
        {
            // The name is sent twice: as a quoted plain value and as an RFC 5987 UTF-8
            // percent-encoded value. For example, "Ä.xml" becomes filename*=utf-8''%C3%84.xml.
            Context.Response.Headers.Add("Content-Disposition", String.Format("attachment; filename=\"{0}\"; filename*=utf-8''{1}", strFileName, Uri.EscapeDataString(strFileName)));
        }
        #endregion
    }
}
