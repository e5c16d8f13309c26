using System.Xml;

namespace Privitix.IO
{
    /// <summary>
    /// One appSettings entry (add key/value).
    /// </summary>
    public class SettingElement
    {
        private string m_strKey;
        private string m_strValue;

        public SettingElement(string strKey, string strValue)
        {
            m_strKey = strKey;
            m_strValue = strValue;
        }

        public string Key
        {
            get { return m_strKey; }
        }

        public string Value
        {
            get { return m_strValue; }
        }
    }

    /// <summary>
    /// One connectionStrings entry (add name/connectionString).
    /// </summary>
    public class ConnectionStringElement
    {
        private string m_strName;
        private string m_strConnectionString;

        public ConnectionStringElement(string strName, string strConnectionString)
        {
            m_strName = strName;
            m_strConnectionString = strConnectionString;
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string ConnectionString
        {
            get { return m_strConnectionString; }
        }
    }

    /// <summary>
    /// An application's .config file (Web.Config or an .exe.config) held in memory: the settings
    /// can be set and merged, everything else in the file is kept as it is. Loaded and saved by
    /// ConfigurationFileWriter.
    /// </summary>
    public class ConfigurationFile
    {
        private const string APP_SETTINGS = "appSettings";
        private const string CONNECTION_STRINGS = "connectionStrings";

        private XmlDocument m_doc;

        internal ConfigurationFile(XmlDocument doc)
        {
            m_doc = doc;
        }

        internal XmlDocument Document
        {
            get { return m_doc; }
        }

        /// <summary>
        /// Sets the value of the key, adding the entry when the file has none.
        /// </summary>
        public void AddAppSetting(SettingElement setting)
        {
            XmlElement elAdd = m_FindOrAdd(APP_SETTINGS, "key", setting.Key);
            elAdd.SetAttribute("value", setting.Value);
        }

        /// <summary>
        /// Sets the connection string of the name, adding the entry when the file has none.
        /// </summary>
        public void AddConnectionString(ConnectionStringElement connectionString)
        {
            XmlElement elAdd = m_FindOrAdd(CONNECTION_STRINGS, "name", connectionString.Name);
            elAdd.SetAttribute("connectionString", connectionString.ConnectionString);
        }

        /// <summary>
        /// Takes over the app settings and connection strings of another file (e.g. the one of an
        /// earlier installation): its values replace the ones here, and entries only it has are
        /// added with all their attributes.
        /// </summary>
        public void Merge(ConfigurationFile other)
        {
            m_MergeSection(other, APP_SETTINGS, "key");
            m_MergeSection(other, CONNECTION_STRINGS, "name");
        }

        private void m_MergeSection(ConfigurationFile other, string strSection, string strKeyAttribute)
        {
            XmlElement elOtherSection = other.m_GetSection(strSection, false);
            if (elOtherSection == null)
                return;
            foreach (XmlNode node in elOtherSection.ChildNodes)
            {
                XmlElement elOtherAdd = node as XmlElement;
                if (elOtherAdd == null || elOtherAdd.Name != "add" || !elOtherAdd.HasAttribute(strKeyAttribute))
                    continue;
                XmlElement elAdd = m_FindOrAdd(strSection, strKeyAttribute, elOtherAdd.GetAttribute(strKeyAttribute));
                foreach (XmlAttribute attr in elOtherAdd.Attributes)
                    elAdd.SetAttribute(attr.Name, attr.Value);
            }
        }

        /// <summary>
        /// The add element of the section whose key attribute has the value; a new one (and the
        /// section) is made when there is none.
        /// </summary>
        private XmlElement m_FindOrAdd(string strSection, string strKeyAttribute, string strKey)
        {
            XmlElement elSection = m_GetSection(strSection, true);
            foreach (XmlNode node in elSection.ChildNodes)
            {
                XmlElement elAdd = node as XmlElement;
                if (elAdd != null && elAdd.Name == "add" && elAdd.GetAttribute(strKeyAttribute) == strKey)
                    return elAdd;
            }
            XmlElement elNew = m_doc.CreateElement("add");
            elNew.SetAttribute(strKeyAttribute, strKey);
            elSection.AppendChild(elNew);
            return elNew;
        }

        private XmlElement m_GetSection(string strSection, bool bCreate)
        {
            XmlElement elConfiguration = m_doc.DocumentElement;
            if (elConfiguration == null)
            {
                if (!bCreate)
                    return null;
                elConfiguration = m_doc.CreateElement("configuration");
                m_doc.AppendChild(elConfiguration);
            }
            XmlElement elSection = elConfiguration[strSection];
            if (elSection == null && bCreate)
            {
                elSection = m_doc.CreateElement(strSection);
                elConfiguration.AppendChild(elSection);
            }
            return elSection;
        }
    }
}
