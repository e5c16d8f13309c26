using System;
using WelmeRel.Online.Scripting;
using Privitix.Reflection;
using System.Collections.Generic;
using Privitix.Templating;

namespace WelmeRel.WebServiceScript
{
    /// <summary>
    /// Extends ScriptApp with web service scripts.
    /// </summary>
    [Loadable(Installable=false, Description="Extends ScriptApp for WebServiceScript")]
    public class ScriptAppExtender : Extender
    {
        /// <summary>
        /// When the extender is installed
        /// </summary>
        /// <param name="extensible"></param>
        protected override void DoExtend(IExtensible extensible)
        {
            ScriptApp app = (ScriptApp)extensible;
            app.OnRemove += RemoveByScriptApp;
            app.OnTemplateExport += ExportScriptApp;
            app.OnTemplateImport += ImportScriptApp;
        }

        /// <summary>
        /// Class the extender extends.
        /// </summary>
        protected override string ExtendedType
        {
            get { return typeof(ScriptApp).FullName; }
        }

        /// <summary>
        /// Remove script app and all related items.
        /// </summary>
        /// <param name="scriptApp">ScriptApp to remove.</param>
        public static void RemoveByScriptApp(ScriptApp scriptApp)
        {
            if (scriptApp != null)
            {
                // Runs only for a non-null app; a null app is ignored rather than reported.
                WebServiceScriptReader reader = new WebServiceScriptReader();
                foreach (WebServiceScriptBag bag in reader.GetByApplicationAndScriptApp(scriptApp.ApplicationID, scriptApp.ID))
                {
                    // A fresh writer per script, loaded by ID, so each removal is persisted
                    // independently through Remove followed by Update.
                    WebServiceScriptWriter writer = new WebServiceScriptWriter();
                    writer.LoadByID(bag.ID);
                    writer.Remove();
                    writer.Update();
                }
                // Cleared when the removal's transaction ends, so a read in between cannot refill the
                // cache with the deleted scripts.
                Privitix.DAO.TransactionDoneHelper.OnTransactionDone((trans, bSuccessful) => CachedWebServiceScriptReader.ClearCache());
            }
        }

        /// <summary>
        /// Export web services.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="writer"></param>
        /// <param name="context"></param>
        public static void ExportScriptApp(ScriptApp app, TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteStartElement("WebServiceScripts");
            foreach (WebServiceScriptBag bag in (new WebServiceScriptReader()).GetByApplicationAndScriptApp(app.ApplicationID, app.ID))
            {
                // Only a reference GUID is written here; the script body is exported through the
                // writer type's own template export, keyed by the same type name.
                writer.WriteValue("WebServiceScriptRef", context.GetGuid(bag.ID, typeof(WebServiceScriptWriter).FullName));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Import web services.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="node"></param>
        /// <param name="context"></param>
        /// <param name="imported"></param>
        public static void ImportScriptApp(ScriptApp app, TemplateXmlNode node, TemplateImportContext context, List<IScriptAppItem> imported)
        {
            // Each reference node must hold a GUID string that the import context already resolved
            // to a WebServiceScriptWriter; a missing or other-typed reference fails the cast.
            foreach (TemplateXmlNode webServiceNode in node.SelectNodes("ggs:WebServiceScripts/ggs:WebServiceScriptRef"))
            {
                WebServiceScriptWriter writer = (WebServiceScriptWriter)context.GetRef(new Guid(webServiceNode.ReadValue<string>()));
                // Imported writers are handed back to the caller, which owns attaching them to the
                // script app.
                imported.Add(writer);
            }
        }
    }
}
