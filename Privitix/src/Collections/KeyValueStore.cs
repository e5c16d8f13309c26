using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Privitix.Collections
{
    /// <summary>
    /// Keyed values stored as XML in one text column (the state of an accumulator). Each key
    /// appears once; setting a key marks the store as changed until the owner clears HasChanges
    /// after saving.
    /// </summary>
    public class KeyValueStore
    {
        private bool m_bHasChanges = false;

        private List<KeyValueStoreItem> m_items = new List<KeyValueStoreItem>();

        [
            XmlArray("Items"),
            XmlArrayItem("Item"),
        ]
        public List<KeyValueStoreItem> Items
        {
            get { return m_items; }
            set { m_items = value; }
        }

        /// <summary>
        /// A key that is not stored reads as null.
        /// </summary>
        [XmlIgnore]
        public object this[string key]
        {
            get
            {
                KeyValueStoreItem item = m_items.Find(delegate(KeyValueStoreItem i) { return i.Key == key; });
                return item != null ? item.Value : null;
            }
            set
            {
                m_bHasChanges = true;
                m_items.RemoveAll(delegate(KeyValueStoreItem i) { return i.Key == key; });
                m_items.Add(new KeyValueStoreItem(key, value));
            }
        }

        [XmlIgnore]
        public bool HasChanges
        {
            get { return m_bHasChanges; }
            set { m_bHasChanges = value; }
        }

        /// <summary>
        /// Null or empty XML (a column never written) gives an empty store.
        /// </summary>
        public static KeyValueStore LoadXML(string xml)
        {
            KeyValueStore store = new KeyValueStore();
            if (!string.IsNullOrEmpty(xml))
            {
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(KeyValueStore));
                    store = (KeyValueStore)serializer.Deserialize(sr);
                }
            }
            return store;
        }

        public string ToXMLString()
        {
            StringBuilder builder = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(builder))
            {
                using (XmlTextWriter textwriter = new XmlTextWriter(stringWriter))
                {
                    textwriter.Formatting = Formatting.None;
                    XmlSerializer serializer = new XmlSerializer(typeof(KeyValueStore));
                    serializer.Serialize(textwriter, this);
                }
            }
            return builder.ToString();
        }
    }
}
