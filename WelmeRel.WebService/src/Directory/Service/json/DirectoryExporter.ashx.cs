/*
 * Serves a JSON-RPC method that streams a stored link script to the browser as a downloadable XML
 * file. The caller's session comes from a facade created on first use, and it must hold the
 * "_EditLinkScript" application privilege before anything is loaded or written. The script is
 * loaded by application and ID, wrapped in a template exporter and written straight into the HTTP
 * response. If export throws, the response is cleared and replaced by a plain-text error
 * attachment.
 */
using Privitix.Json.Rpc;
using System;
using System.IO;
using System.Web;
using Privitix.DAO;
using Privitix.Templating;
using WelmeRel.Directory.Service.json;
using WelmeRel.Online.Link.Scripting;
using Jayrock.JsonRpc;

namespace WelmeRel.Directory.Service.json
{
    [Privitix.Reflection.Loadable]
    public class DirectoryExporter : PluginableExportStreamRpcHandler
    {
        private DirectoryFacade m_facade = null;

        private DirectoryFacade DirectoryFacade
        {
            get
            {
                // The facade is built on first access and then reused for the life of this handler
                // instance.
                if (m_facade == null)
                {
                    m_facade = new JsonDirectoryFacade();
                }
                return m_facade;
            }
        }        

        [JsonRpcMethod()]
        public void ExportLinkScript(int appId, int iScriptID)
        {
            Privitix.Directory.Session session = DirectoryFacade.GetSession(appId);
            // The check runs before the script is loaded, so a caller without the privilege gets
            // an AuthorizationException and the response is never touched.
            if (!session.CheckApplicationPrivilege("_EditLinkScript")) {
                throw new Privitix.Directory.Security.AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            LinkScriptWriter script = new LinkScriptWriter();
            script.LoadByApplicationAndID(appId, iScriptID);
            TemplateExporter templateExporter = new TemplateExporter(script);

            HttpResponse response = HttpContext.Current.Response;
            try {
                

                // Clear drops any buffered output so the download holds only the exported XML, and
                // the file name is taken from the script's Name.
                response.Clear();
                response.ContentType = "application/octet-stream";
                response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}.xml\"", script.Name));

                templateExporter.Export(response.OutputStream, TemplateType.LinkScript);

                response.Flush();
            }
            catch(Exception error) {

                // It is to late to take back the header, as it has already been sent

                response.Clear();
                // Headers are cleared too, so the error attachment is named error.txt instead of
                // carrying the script's file name.
                response.ClearHeaders();
                response.ContentType = "application/octet-stream";
                response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"error.txt\"", new object[0]));
                using (StreamWriter sw = new StreamWriter(response.OutputStream))
                {
                    sw.WriteLine("Error while trying to export link script '" + script.Name + "':");
                    sw.WriteLine(error);
                }
                
                response.Flush();                
            }            
        }

        public override string Namespace
        {
            get { return "DirectoryExporter"; }
        }

        public override string Url
        {
            get { return "Services/DirectoryExporter.ashx"; }
        }
    }
}
