/*
 * Stores one web service script record (name, script body, enabled flag, owning application and
 * script app) through a SQL DAO; each property reads or writes the DAO's field. ToBag copies the
 * current values into a WebServiceScriptBag, the type the readers return. For templates, it
 * exports and imports name, script and enabled flag, and reports the application ID as its parent
 * object.
 */
using System;
using WelmeRel.WebServiceScript.DAO;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Templating;
using WelmeRel.Online.Scripting;

namespace WelmeRel.WebServiceScript
{
    public class WebServiceScriptWriter : BOItem
        , ITemplate
        , IManagedTemplateType
        , IScriptAppItem
    {
        public WebServiceScriptWriter()
        {
            // Every property and load call goes through this DAO. It must be set in the
            // constructor, or the m_DAO cast fails.
            SetDaoObject(new WebServiceScriptWriterDAOSQL());
        }

        private WebServiceScriptWriterDAOSQL m_DAO
        {
            get { return (WebServiceScriptWriterDAOSQL)DaoBaseObject; }
        }

        public WebServiceScriptBag ToBag()
        {
            return new WebServiceScriptBag(ID, Name, ApplicationID,Script,Enabled, ScriptAppID);
        }

        public void LoadByID(int iServiceScriptID, int iApplicationID)
        {
            // Loads by script ID and application ID together, so the lookup is limited to the
            // given application.
            m_DAO.LoadByID(iServiceScriptID, iApplicationID);
        }

        public int ApplicationID
        {
            get { return m_DAO.ApplicationID; }
            set { m_DAO.ApplicationID = value; }
        }

        public string Name
        {
            get { return m_DAO.Name; }
            set 
            {
                // Only ASCII letters and digits, which keeps the name usable as a single URL path
                // segment; a null value throws from the regex.
                if (System.Text.RegularExpressions.Regex.IsMatch(value, "^[a-zA-Z0-9]+$"))
                {
                    m_DAO.Name = value;
                }
                else
                {
                    throw new InvalidOperationException("The name can only contain numbers and English letters");
                }
            }
        }

        public string Script
        {
            get { return m_DAO.Script; }
            set { m_DAO.Script = value; }
        }

        public bool Enabled
        {
            get { return m_DAO.Enabled; }
            set { m_DAO.Enabled = value; }
        }

        public int ScriptAppID
        {
            get { return m_DAO.ScriptAppID; }
            set { m_DAO.ScriptAppID = value; }
        }

        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            // ApplicationID and ScriptAppID are not exported. On import the application comes from
            // the context, and the script app link is attached by the caller.
            writer.WriteValue("Name", Name);
            writer.WriteValue("Script", Script);
            writer.WriteValue("Enabled", Enabled);
            // Marks the layout of this export.
            writer.WriteValue("TemplateFormat", 1);
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            // The template's parent object becomes the owning application; ScriptAppID is not
            // imported here.
            ApplicationID = context.ParentObjectID;
            Name = node.ReadValue<string>("Name");
            Script = node.ReadValue<string>("Script");
            Enabled = node.ReadValue<bool>("Enabled");
        }

        protected override int ParentObjectID
        {
            // Uses the same value that import sets from context.ParentObjectID. An exported and
            // re-imported script therefore keeps the new parent application as its owner.
            get { return ApplicationID; }
        }

        protected override string ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }
    }
}
