using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Provides low-level database operations for TrackFilterSettings
    /// </summary>
    public class TrackFilterSettingsDAOSQL : DAOItem
    {
        List<Property> m_Properties = null;

        /// <summary>
        /// Constructor for TrackFilterSettingsDAOSQL
        /// </summary>
        public TrackFilterSettingsDAOSQL()
            : base("track_filter_setting")
        {
            m_Properties = new List<Property>();
        }

        #region DAOItem Members

        /// <summary>
        /// Loads a TrackFilterSetting by id
        /// </summary>
        /// <param name="iID">TrackFilterSetting id</param>
        public override void LoadByID(int iID)
        {
            this.Fill("SELECT * FROM track_filter_setting WHERE track_filter_setting_id = " + iID);
        }
        #endregion

        /// <summary>
        /// The name of the TrackPostProcessor
        /// </summary>
        public string Name
        {
            get
            {
                return GetString("name");
            }
            set
            {
                SetString("name", value);
            }
        }

        /// <summary>
        /// Gets the properties of the TrackPostProcessor
        /// </summary>
        internal List<Property> Properties
        {
            get
            {
                return m_Properties;
            }
        }

        /// <summary>
        /// OnLoaded
        /// </summary>
        /// <param name="strTableName"></param>
        protected override void OnLoaded(string strTableName)
        {
            base.OnLoaded(strTableName);
            // Properties are parsed from the value column right after each load. If the column is
            // empty, the list keeps whatever it held before.
            m_LoadPropertyXML();
        }

        /// <summary>
        /// Updates the TrackFilterSetting
        /// </summary>
        public override void Update()
        {
            // A deleted row skips the write, because a deleted DataRow cannot have a column set.
            if (!this.IsBaseDataRowDeleted)
            {
                this.SetString("value", m_GetPropertyXML());
            }
            base.Update();
        }

        /// <summary>
        /// Loads the properties from XML stored in value column
        /// </summary>
        void m_LoadPropertyXML()
        {
            string sValue = GetString("value");
            if (!string.IsNullOrEmpty(sValue))
            {
                using (StringReader reader = new StringReader(sValue))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Property>));
                    // A null result from deserialization becomes an empty list, so Properties is
                    // never null after a load.
                    m_Properties = serializer.Deserialize(reader) as List<Property> ?? new List<Property>();
                }
            }
        }

        /// <summary>
        /// Serializes the properties to XML and stores it in the Value column
        /// </summary>
        string m_GetPropertyXML()
        {
            String result = null;
            if (m_Properties != null)
            {
                // Create a StringWriter to hold the XML data.
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                    {
                        // Set the indent property to 0 to preserve space in the value column
                        writer.Indentation = 0;
                        XmlSerializer serializer = new XmlSerializer(typeof(List<Property>));
                        serializer.Serialize(writer, m_Properties);
                        // The whole serialized property list is stored as a single string in the
                        // value column.
                        result = stringWriter.GetStringBuilder().ToString();
                    }
                }
            }

            return result;
        }
    }
}
