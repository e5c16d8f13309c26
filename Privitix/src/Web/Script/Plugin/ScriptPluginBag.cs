using System;
using System.Collections.Generic;
using Privitix.Serialization;

namespace Privitix.Web.Script.Plugin
{
    /// <summary>
    /// A script plugin as parsed from its XML configuration or read from script_plugin with its
    /// pages, files, services, privileges and flag notifier operations. Represents a
    /// ScriptPluginWriter for privilege object restrictions (_UsePlugin).
    /// </summary>
    [Serialize]
    public class ScriptPluginBag : IBORepresentation
    {
        /// <summary>
        /// Holds the constructor's ID until SetID replaces it with the stored row's ID.
        /// </summary>
        private int m_iID = 0;
        private string m_strName = null;
        private string m_strCategory = null;
        private string m_strDescription = null;
        private string m_strVirtualFilePath = null;
        private string m_strActivatorAssemblyName = null;
        private string m_strActivatorTypeName = null;
        private Version m_version = null;
        private int m_iLoadOrder = 0;
        private ScriptPageBag[] m_arrPages = null;
        private ScriptFileBag[] m_arrFiles = null;
        private WebServiceBag[] m_arrServices = null;
        private ScriptPrivilegeBag[] m_arrPrivileges = null;
        private ScriptFlagNotifierOperationBag[] m_arrFlagNotifierOperations = null;
        private bool m_bMobilePlugin = false;

        /// <summary>
        /// Creates a plugin that is not a mobile plugin.
        /// </summary>
        public ScriptPluginBag(int iID, string strName, string strCategory, string strDescription, string strVirtualFilePath,
            string strActivatorAssemblyName, string strActivatorTypeName, Version version, int iLoadOrder,
            ScriptPageBag[] arrPages, ScriptFileBag[] arrFiles, WebServiceBag[] arrServices,
            ScriptPrivilegeBag[] arrPrivileges, ScriptFlagNotifierOperationBag[] arrFlagNotifierOperations)
            : this(iID, strName, strCategory, strDescription, strVirtualFilePath, strActivatorAssemblyName, strActivatorTypeName,
                version, iLoadOrder, arrPages, arrFiles, arrServices, arrPrivileges, arrFlagNotifierOperations, false)
        {
        }

        /// <summary>
        /// The arrays are kept as passed, not copied, so later changes by the caller show through
        /// this bag. Any of them may be null.
        /// </summary>
        public ScriptPluginBag(int iID, string strName, string strCategory, string strDescription, string strVirtualFilePath,
            string strActivatorAssemblyName, string strActivatorTypeName, Version version, int iLoadOrder,
            ScriptPageBag[] arrPages, ScriptFileBag[] arrFiles, WebServiceBag[] arrServices,
            ScriptPrivilegeBag[] arrPrivileges, ScriptFlagNotifierOperationBag[] arrFlagNotifierOperations, bool bMobilePlugin)
        {
            m_iID = iID;
            m_strName = strName;
            m_strCategory = strCategory;
            m_strDescription = strDescription;
            m_strVirtualFilePath = strVirtualFilePath;
            m_strActivatorAssemblyName = strActivatorAssemblyName;
            m_strActivatorTypeName = strActivatorTypeName;
            m_version = version;
            m_iLoadOrder = iLoadOrder;
            m_arrPages = arrPages;
            m_arrFiles = arrFiles;
            m_arrServices = arrServices;
            m_arrPrivileges = arrPrivileges;
            m_arrFlagNotifierOperations = arrFlagNotifierOperations;
            m_bMobilePlugin = bMobilePlugin;
        }

        [Serialize]
        public int ID
        {
            get { return m_iID; }
        }

        /// <summary>
        /// Set once the plugin row is stored.
        /// </summary>
        public void SetID(int iID)
        {
            m_iID = iID;
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
        }

        [Serialize]
        public string Category
        {
            get { return m_strCategory; }
        }

        [Serialize]
        public string Description
        {
            get { return m_strDescription; }
        }

        /// <summary>
        /// Virtual path of the plugin's XML configuration; identifies the plugin in script_plugin.
        /// </summary>
        public string VirtualFilePath
        {
            get { return m_strVirtualFilePath; }
        }

        /// <summary>
        /// VirtualFilePath, the activator names, Version, Privileges and FlagNotifierOperations
        /// carry no [Serialize] attribute, unlike the other properties.
        /// </summary>
        public string ActivatorAssemblyName
        {
            get { return m_strActivatorAssemblyName; }
        }

        public string ActivatorTypeName
        {
            get { return m_strActivatorTypeName; }
        }

        public Version Version
        {
            get { return m_version; }
        }

        [Serialize]
        public int LoadOrder
        {
            get { return m_iLoadOrder; }
        }

        [Serialize]
        public ScriptPageBag[] Pages
        {
            get { return m_arrPages; }
        }

        [Serialize]
        public ScriptFileBag[] Files
        {
            get { return m_arrFiles; }
        }

        [Serialize]
        public WebServiceBag[] Services
        {
            get { return m_arrServices; }
        }

        public ScriptPrivilegeBag[] Privileges
        {
            get { return m_arrPrivileges; }
        }

        public ScriptFlagNotifierOperationBag[] FlagNotifierOperations
        {
            get { return m_arrFlagNotifierOperations; }
        }

        [Serialize]
        public bool IsMobilePlugin
        {
            get { return m_bMobilePlugin; }
        }

        /// <summary>
        /// Application business object types of the plugin's pages, each once.
        /// </summary>
        public string[] ApplicationBoTypes
        {
            // Null pages give an empty array. Pages without a type are skipped, and first-seen
            // order is kept: types A, null, B, A give [A, B].
            get
            {
                List<string> lstTypes = new List<string>();
                if (m_arrPages != null)
                {
                    foreach (ScriptPageBag page in m_arrPages)
                    {
                        if (page.ApplicationBoType != null && !lstTypes.Contains(page.ApplicationBoType))
                        {
                            lstTypes.Add(page.ApplicationBoType);
                        }
                    }
                }
                return lstTypes.ToArray();
            }
        }

        /// <summary>
        /// Always ScriptPluginWriter, whatever the plugin holds.
        /// </summary>
        public Type RepresentingBOType
        {
            get { return typeof(ScriptPluginWriter); }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", m_strName, m_version, m_strVirtualFilePath);
        }
    }
}
