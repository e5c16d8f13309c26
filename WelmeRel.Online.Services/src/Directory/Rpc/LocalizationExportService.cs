/*
 * Serves a language export as a downloadable file through JSON-RPC under the
 * "LocalizationExporter" namespace. ExportLanguage has the facade write the translations into a
 * UTF-8 memory buffer, builds a file name from the language name and writes the buffered bytes to
 * the response output. The facade is created lazily from the session ID and reused for later calls
 * on the same instance.
 */
using System;
using System.Text;
using Privitix.Localization;
using WelmeRel.Online.Net.Http.Rpc;
using WelmeRel.Online.Services;
using Jayrock.JsonRpc;
using System.Net;
using System.IO;
using Privitix.Reflection;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    [MigratedService]      
    [Loadable(Description = "Localization RPC Service")]
    public class LocalizationExportService : FileExportRpcHandler
    {           
        LocalizationFacade m_facade;

        /// <summary>
        /// Empty override; the export headers are added inside ExportLanguage once the file name is
        /// known.
        /// </summary>
        protected override void SetupResponse(HttpListenerResponse response)
        {
        }                    

        [JsonRpcMethod()]
        public void ExportLanguage(int appId, string strGuid)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    bool bAll;
                    // The facade writes into the buffer, returns the language name and reports
                    // through bAll whether the whole language was exported.
                    string langName = Facade.ExportTranslatedLanguage(appId, sw, new Guid(strGuid), out bAll);
                    string filename = filenameFromLanguageName(langName);
                    // A partial export gets a "_Changes" suffix, e.g. "German" becomes
                    // "German_Changes.lang".
                    if (!bAll)
                    {
                        filename += "_Changes";
                    }
                    Context.Response.Headers.Add("Content-Type", "application/xml");
                    Context.Response.Headers.Add(string.Format("Content-Disposition: attachment; filename=\"{0}.{1}\"", filename, "lang"));
                    // The writer must be flushed and the stream rewound before the bytes are
                    // taken, or buffered text would be missing.
                    sw.Flush();
                    ms.Position = 0;
                    byte[] bytes = ms.ToArray();
                    OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Replaces every character outside letters, digits, '-', '_' and '.' with '_'. Example:
        /// "Français (CA)" becomes "Fran_ais__CA_".
        /// </summary>
        protected static string filenameFromLanguageName(string strLang)
        {
            string strValidCharacters = "-_.0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            int iValid = 0;
            char[] fileName = strLang.ToCharArray();
            for (int i = 0; i < fileName.Length; i++)
            {
                if (strValidCharacters.IndexOf(fileName[i]) < 0)
                {
                    fileName[i] = '_';
                }
                else
                {
                    iValid++;
                }
            }
            // Falls back to "language" when no character was kept, which includes an empty name or
            // one written entirely in other scripts.
            if (iValid == 0)
            {
                return "language";
            }

            return new string(fileName);
        }

        public override string Namespace
        {
            get { return "LocalizationExporter"; }
        }

        protected LocalizationFacade Facade
        {
            get
            {
                return m_facade ?? (m_facade = new LocalizationFacade((int)SessionID));
            }
        }
    }
}
