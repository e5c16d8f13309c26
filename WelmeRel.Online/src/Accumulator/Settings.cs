/*
 * Holds key/value settings that round-trip through XmlSerializer as an Items array of Item
 * elements with short k and v children. The string indexer reads the first item with a matching
 * key. Writing through it replaces any equal item, appends the new one and sets HasChanges.
 * HasChanges is ignored by the serializer, so a Settings from LoadXML starts with it false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRel.Online.Accumulator
{
    /// <summary>
    /// Value is typed object, so the serializer only handles the runtime types it knows. These
    /// array and pair types are declared here, and one not listed makes serialization throw
    /// InvalidOperationException.
    /// </summary>
    [
        XmlInclude(typeof(object[])),
        XmlInclude(typeof(int[])),
        XmlInclude(typeof(long[])),
        XmlInclude(typeof(double[])),
        XmlInclude(typeof(bool[])),
        XmlInclude(typeof(string[])),
        XmlInclude(typeof(DateTime[])),
        XmlInclude(typeof(Privitix.Collections.Pair<string, object>)),
        XmlInclude(typeof(Privitix.Collections.Pair<string, object>[])),
    ]
    public class SettingValue
    {
        private string m_key;

        public SettingValue()
        {
        }

        public SettingValue(string key, object value)
        {
            Key = key;
            Value = value;
        }

        [XmlElement("k")]
        public string Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        private object m_value;

        [XmlElement("v")]
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public override bool Equals(object obj)
        {
            // Equality rests on key hash codes, which lets the indexer setter's Remove find the
            // older entry with the same key.
            return obj is SettingValue && obj.GetHashCode().Equals(GetHashCode());
        }

        public override int GetHashCode()
        {
            // A null Key throws NullReferenceException here, and so in Equals too.
            return Key.GetHashCode();
        }

    }

    public class Settings
    {
        private bool m_bHasChanges = false;

        private List<SettingValue> m_items = new List<SettingValue>();

        [
            XmlArray("Items"),
            XmlArrayItem("Item"),
        ]
        public List<SettingValue> Items
        {
            get { return m_items; }
            set { m_items = value; }
        }

        [XmlIgnore]
        public object this[string key]
        {
            get
            {
                // Missing keys and keys stored with a null value both return null.
                SettingValue item = m_items.Find(delegate(SettingValue i) { return i.Key == key; });
                return item != null ? item.Value : null;
            }
            set
            {
                m_bHasChanges = true;
                SettingValue s = new SettingValue(key, value);
                // Remove drops only the first equal item, and the new one goes to the end.
                // Example: items a,b, then this["a"]=1, gives b,a.
                m_items.Remove(s); // remove if existing
                m_items.Add(s);
            }
        }

        [XmlIgnore]
        public bool HasChanges
        {
            get { return m_bHasChanges; }
            set { m_bHasChanges = value; }
        }

        public static Settings LoadXML(string xml)
        {
            Settings settings = new Settings();
            // Null or empty input yields an empty Settings instead of a deserializer error.
            if (!string.IsNullOrEmpty(xml))
            {
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    settings = (Settings)serializer.Deserialize(sr);
                }
            }
            return settings;
        }

        public string ToXMLString()
        {
            System.Text.StringBuilder builder = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(builder))
            {
                using (XmlTextWriter textwriter = new XmlTextWriter(stringWriter))
                {
                    textwriter.Formatting = Formatting.None;
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    serializer.Serialize(textwriter, this);


                }
            }
            // Both writers are disposed, flushing their output into builder, before it is read.
            return builder.ToString();
        }
    }
}
