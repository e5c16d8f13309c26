/*
 * Streams one language's translations to the browser as a downloadable XML file. ExportLanguage
 * clears the current HTTP response, has LocalizationFacade write the export through a StreamWriter
 * on the response stream, then names the download. The name is built from the returned language
 * name by filenameFromLanguageName and gets a "_Changes" suffix when the export is partial. The
 * ILoadable and IPluginableService members only supply the namespace, URL, empty load hooks and no
 * dependencies.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using Jayrock.JsonRpc;
using Privitix.Web;
using Jayrock.JsonRpc.Web;
using Privitix.Serialization;
using Privitix.Configuration;
using Privitix.Localization;
using System.IO;
using Privitix.Reflection;


namespace WelmeRel.Admin.Service.json
{
    public class LocalizationExporter : StreamRpcHandler, IPluginableService, ILoadable 
    {
        LocalizationFacade m_facade = null;

        LocalizationFacade LocalizationFacade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new LocalizationFacade();
                }

                return m_facade;
            }
        }

        [JsonRpcMethod]
        public void ExportLanguage(int appId, string strGuid)
        {
            // The response is cleared of earlier body and headers so that only the export is sent.
            System.Web.HttpResponse opStream = System.Web.HttpContext.Current.Response;
            opStream.Clear();
            opStream.ClearHeaders();
            opStream.ContentType = "application/xml";
            TextWriter op = new StreamWriter(opStream.OutputStream);
            bool bExportedCompleteList;
            // The facade writes the export and returns the language name; the out flag reports
            // whether the whole list was written or only part of it.
            string strLanguage = LocalizationFacade.ExportTranslatedLanguage(appId, op, new Guid(strGuid), out bExportedCompleteList);

            strLanguage = filenameFromLanguageName(strLanguage);
            // Example: language "Deutsch", partial export, giving the download name
            // "Deutsch_Changes.lang".
            if (!bExportedCompleteList)
            {
                strLanguage += "_Changes";
            }

            // The Content-Disposition header is added after the body was handed to the writer and
            // before the final flush.
            opStream.AddHeader("Content-Disposition", String.Format("attachment; filename=\"{0}.{1}\"", strLanguage, "lang"));
            opStream.Flush();
        }

        /// <summary>
        /// Makes a file name by replacing every character outside ASCII letters, digits, '-', '_'
        /// and '.' with '_'. Example: "Français (CA)" becomes "Fran_ais__CA_". If no character is
        /// valid, as with an empty string or one made only of non-Latin letters, it returns
        /// "language". A null input throws at ToCharArray.
        /// </summary>
        protected static string filenameFromLanguageName(string strLang)
        {
            string strAllowedChars = "-_.0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            int iNumberValidChars = 0;

            char[] arrToReplace = strLang.ToCharArray();

            for (int i = 0; i < arrToReplace.Length; ++i)
            {
                if (strAllowedChars.IndexOf(arrToReplace[i]) < 0)
                {
                    arrToReplace[i] = '_';
                }
                else
                {
                    ++iNumberValidChars;
                }
            }

            if (iNumberValidChars == 0)
            {
                return "language";
            }

            return new string(arrToReplace);
        }
        #region IService Members

        public string Namespace
        {
            get { return "LocalizationExporter"; }
        }

        public string Url
        {
            get { return "Services/LocalizationExporter.ashx"; }
        }
        #endregion

        #region ILoadable Members

        /// <summary>
        /// The ILoadable hooks do nothing for this service.
        /// </summary>
        public virtual void Load(LoadableType loadableType)
        {
        }

        public virtual void Install(LoadableType loadableType)
        {
        }

        public virtual void Upgrade(LoadableType loadableType)
        {
        }

        /// <summary>
        /// A new empty list is returned on every access, meaning the service declares no
        /// dependencies.
        /// </summary>
        public virtual List<Type> Dependencies
        {
            get { return new List<Type>(); }
        } 
        #endregion
    }
}
