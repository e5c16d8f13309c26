/*
 * Serves two file downloads over RPC: user search results through a DirectoryFacade and
 * application console data through an ApplicationConsoleRpcFacade, each created on first use from
 * the session ID. Each export has its facade write into a memory stream and return a file name. It
 * then sets an attachment Content-Disposition header with that name and copies the buffered bytes
 * to the handler's OutputStream. Nothing is returned to the RPC caller; the response body is the
 * file itself.
 */
using System;
using WelmeRel.Online.Net.Http.Rpc;

using System.IO;

using Privitix.Reflection;
using WelmeRel.Online.ApplicationConsole.Service;
using WelmeRel.Online.Batch;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    /// <summary>
    /// Directory file exporter that utilizes Rpc module to interact with javascript browser side scripts.
    /// </summary>
    [Loadable(Description = "File Exporter for the Directory Service", Installable = true)]
    public class DirectoryFileExporterHandler : FileExportRpcHandler
    {
        #region fields

        private DirectoryFacade m_facade;
        private ApplicationConsoleRpcFacade m_applicationConsoleRpcFacade;
        
        #endregion

        #region Methods

        /// <summary>
        /// Exports user search results to csv formatted file.
        /// </summary>
        /// <param name="appId">Application ID whereby the user search is exported from.</param>
        /// <param name="csvArr">String array of csv records from the client-side script.</param>
        [JsonRpcMethod(Idempotent = true)]
        public void ExportUserSearch(int appId , string[][] csvArr)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                
                // The facade fills the stream and returns the download name. ToArray copies the
                // whole stream content whatever the current position is, so no rewind is needed
                // before reading it back.
                string filename = Facade.ExportUserSearch(appId, stream, csvArr);
                
                // The header is added before any bytes are written to OutputStream, because HTTP
                // headers have to come before the body.
                Context.Response.Headers.Add("Content-Disposition", String.Format("attachment; filename=\"{0}\"", filename));
                
                byte[] bytes = stream.ToArray();
                OutputStream.Write(bytes, 0, bytes.Length);
                stream.Close();

            }
        }

        [JsonRpcMethod(Idempotent = true)]
        public void ExportApplicationConsole(int appId, string[][] csvArr)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Follows the same sequence as ExportUserSearch; only the facade and the data it
                // writes differ.
                string filename = ApplicationConsoleRpcFacade.ExportApplicationConsole(appId, stream, csvArr);
               
                Context.Response.Headers.Add("Content-Disposition", String.Format("attachment; filename=\"{0}\"", filename));
                
                byte[] bytes = stream.ToArray();
                OutputStream.Write(bytes, 0, bytes.Length);
                stream.Close();

            }
        }
     
        #endregion

        #region properties
        
        private DirectoryFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new DirectoryFacade((int)this.SessionID);
                }
                return m_facade;
            }
        }

        private ApplicationConsoleRpcFacade ApplicationConsoleRpcFacade
        {
            get
            {
                if (m_applicationConsoleRpcFacade == null)
                {
                    m_applicationConsoleRpcFacade = new ApplicationConsoleRpcFacade((int)this.SessionID);
                }
                return m_applicationConsoleRpcFacade;
            }
        }
        /// <summary>
        /// Returns the name space of the class implementation.
        /// </summary>
        public override string Namespace
        {
            get
            {
                return "DirectoryFileExporter";
            }
        }
        #endregion

    }
}
