/*
 * Describes one page plugin as read from an XML file with root element PagePlugin. Name,
 * description, version, application type and an optional layout come from the file. The manager
 * sets ID from the database key and VirtualPath from the file's location after loading.
 */
using System;

using System.Xml.Serialization;

namespace Privitix.Web.UI.Plugin
{
    [XmlRoot("PagePlugin")]
    public class PagePlugin
    {
        /// <summary>
        /// Defaults to 0 for a plugin that has not been matched to a stored row.
        /// </summary>
        private int m_iID = 0;
        private String m_strName;
        private String m_strDescription;
        private String m_strVersion;
        private String m_strAppBoType;
        private String m_strVirtualPath;

        private Layout m_Layout = null;

        public int ID
        {
            get { return m_iID; }
            set { m_iID = value; }
        }

        public String Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
        
        public String Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }

        public String Version
        {
            get { return m_strVersion; }
            set { m_strVersion = value; }
        }

        public String ApplicationBoType
        {
            get { return m_strAppBoType; }
            set { m_strAppBoType = value; }
        }
        public String VirtualPath
        {
            get { return m_strVirtualPath; }
            set { m_strVirtualPath = value; }
        }

        /// <summary>
        /// Tells XmlSerializer to read and write this property as a TabLayout.
        /// </summary>
        [XmlElement(typeof(TabLayout))]
        public Layout Layout
        {
            get { return m_Layout; }
            set { m_Layout = value; }
        }

        

        /// <summary>
        /// A public parameterless constructor is required by XmlSerializer.
        /// </summary>
        public PagePlugin()
        {            
        }
        
    }
}
