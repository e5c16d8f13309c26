/*
 * Holds one string key and an untyped value as a mutable pair whose properties XmlSerializer
 * writes under the short element names k and v.
 */
using System;
using System.Xml.Serialization;

namespace Privitix.Collections
{
    public class KeyValueStoreItem
    {
        private string m_key;
        private Object m_value;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor.
        /// </summary>
        public KeyValueStoreItem()
        {
        }

        public KeyValueStoreItem(string key, Object value)
        {
            m_key = key;
            m_value = value;
        }

        [XmlElement("k")]
        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        [XmlElement("v")]
        public Object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
