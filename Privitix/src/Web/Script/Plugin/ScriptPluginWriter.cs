/*
 * Declares a script plugin business object for the template system, plus two read-only data
 * holders for plugin privileges and settings items. ScriptPluginWriter attaches its writer DAO in
 * the constructor and reads its Name from that DAO. Its template GUID is built from a fixed base
 * GUID and that Name, so the GUID depends on the name. The two bag classes only store their
 * constructor arguments and expose them through getters.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

using Privitix.DAO;
using Privitix.Templating;
using Privitix.ObjectEvent;
using Privitix.Directory;
using Privitix.Web.Script.Plugin.DAO;
using Privitix.Collections;

namespace Privitix.Web.Script.Plugin
{
    public class ScriptPluginWriter : BOItem, ITemplate, IPublisher
    {
        public ScriptPluginWriter()
        {
            // Name casts DaoBaseObject to ScriptPluginWriterDAO, so it depends on this DAO being
            // set here.
            SetDaoObject(new ScriptPluginWriterDAO());
        }

        public string Name
        {
            get { return ((ScriptPluginWriterDAO)DaoBaseObject).Name; }
        }

        public Guid Guid
        {
            // Returns the same value as TemplateGuid, so it also varies with Name.
            get { return TemplateGuid; }
        }

        protected override Guid TemplateGuid
        {
            get 
            {
                // The base value is the same for every writer, and only Name varies the input
                // passed to CreateGuid.
                Guid g = new Guid("{4A208573-9B67-4356-BA29-ECD7B69A0541}");

                return TemplateManager.CreateGuid(g, this.Name);
            }
        }

        protected override bool Original
        {
            get { return false; }
        }

        public override bool TemplateSkipObject
        {
            // Fixed at true for every instance; no state is consulted.
            get { return true; }
        }

        #region ITemplate Members


        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
        }

        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
		}

        #endregion
    }

    /// <summary>
    /// Holds one privilege definition. A constructor sets the values once and they are only read
    /// afterwards.
    /// </summary>
    public class ScriptPrivilegeBag
    {
        /// <summary>
        /// Shorter form that passes null for AddToRolesWithPrivilege.
        /// </summary>
        public ScriptPrivilegeBag(string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags, string strReaderType, string strReaderAssemblyName, string strKind, string strApplicationBOType, bool bApplicationLocalObjects)
            : this(strName, strDescription, strCategory, bManagable, arrTags, strReaderType, strReaderAssemblyName, strKind, strApplicationBOType, bApplicationLocalObjects, null)
        { }

        string m_strName = null;
        string m_strDescription = null;
        string m_strCategory = null;
        /// <summary>
        /// This initializer never takes effect, because both constructors end in the full one,
        /// which assigns every field.
        /// </summary>
        bool m_bManagable = true;
        string[] m_arrTags = null;
        string m_strReaderType = null;
        string m_strReaderAssemblyName = null;
        string m_strKind = null;
        string m_strApplicationBOType = null;
        bool m_bApplicationLocalObjects = false;
        string m_strAddToRolesWithPrivilege = null;

        /// <summary>
        /// Stores each argument as given, without null or range checks. The tag array is kept by
        /// reference, so later changes the caller makes to it show through Tags.
        /// </summary>
        public ScriptPrivilegeBag(string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags, string strReaderType, string strReaderAssemblyName, string strKind, string strApplicationBOType, bool bApplicationLocalObjects, string strAddToRolesWithPrivilege)
        {
            m_strName = strName;
            m_strDescription = strDescription;
            m_strCategory = strCategory;
            m_bManagable = bManagable;
            m_arrTags = arrTags;
            m_strReaderType = strReaderType;
            m_strReaderAssemblyName = strReaderAssemblyName;
            m_strKind = strKind;
            m_strApplicationBOType = strApplicationBOType;
            m_bApplicationLocalObjects = bApplicationLocalObjects;
            m_strAddToRolesWithPrivilege = strAddToRolesWithPrivilege;
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string Description
        {
            get { return m_strDescription; }
        }

        public string Category
        {
            get { return m_strCategory; }
        }

        public bool Managable
        {
            get { return m_bManagable; }
        }

        public string[] Tags
        {
            get { return m_arrTags; }
        }

        public string ReaderType
        {
            get { return m_strReaderType; }
        }

        public string ReaderAssemblyName
        {
            get { return m_strReaderAssemblyName; }
        }

        public string Kind
        {
            get { return m_strKind; }
        }

        public string ApplicationBOType
        {
            get { return m_strApplicationBOType; }
        }

        public bool ApplicationLocalObjects
        {
            get { return m_bApplicationLocalObjects; }
        }

        public string AddToRolesWithPrivilege
        {
            get { return m_strAddToRolesWithPrivilege; }
        }
    }

    /// <summary>
    /// Pairs a SettingsItem with a flag named OverrideExistingValue; both are fixed at
    /// construction.
    /// </summary>
    [Privitix.Serialization.Serialize]
    public class ScriptSettingsItemBag
    {
        SettingsItem m_settingsItem;
        bool m_bOverrideExistingValue = false;

        /// <summary>
        /// Private and parameterless, it leaves the item null and the flag false.
        /// </summary>
        ScriptSettingsItemBag()
        {
        }

        /// <summary>
        /// Both values are stored exactly as passed, including a null item.
        /// </summary>
        public ScriptSettingsItemBag(SettingsItem settingsItem, bool bOverrideExistingValue)
        {
            m_settingsItem = settingsItem;
            m_bOverrideExistingValue = bOverrideExistingValue;
        }

        public SettingsItem SettingsItem
        {
            get { return m_settingsItem; }
        }

        public bool OverrideExistingValue
        {
            get { return m_bOverrideExistingValue; }
        }
    }
}
