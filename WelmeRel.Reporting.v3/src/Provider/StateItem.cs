/*
 * Holds one keyed, categorised value for XML serialization, and the XmlInclude attributes let
 * Value carry the listed array and Pair types. Identity comes from key and category alone, since
 * Equals, the cached hash and CompareTo all ignore Value. The hash is cleared whenever Key or
 * Category is set, and string values lose their control characters, but only when passed to the
 * constructor.
 */
using System;
using System.Runtime.Remoting;
using System.Xml;
using System.Xml.Serialization;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online;

namespace WelmeRel.Reporting.v3.Provider
{
    [XmlInclude(typeof(object[]))]
    [XmlInclude(typeof(int[]))]
    [XmlInclude(typeof(long[]))]
    [XmlInclude(typeof(double[]))]
    [XmlInclude(typeof(bool[]))]
    [XmlInclude(typeof(string[]))]
    [XmlInclude(typeof(DateTime[]))]
    [XmlInclude(typeof(Pair<string, object>))]
    [XmlInclude(typeof(Pair<string, object>[]))]
    public class StateItem : IComparable<StateItem>
    {
        /// <summary>
        /// Null until GetHashCode first runs; the Key and Category setters clear it because both
        /// feed the hash, while the Value setter does not.
        /// </summary>
        [NonSerialized()]
        private int? m_iHashCode = null;

        private string m_strKey;
        private string m_strCategory;
        private object m_oValue;

        public StateItem() { }

        public StateItem(string strKey, string strCategory, object oValue)
        {
            this.m_strKey = strKey;
            this.m_strCategory = strCategory;
            // Control characters are dropped, so "a\tb\nc" becomes "abc"; the Value setter, which
            // XML deserialization also goes through, skips this.
            if (oValue is string)
            {
                string input = (string)oValue;
                char[] clean = new char[input.Length];
                int k = 0;
                foreach (char ch in input)
                {
                    if (char.IsControl(ch) == false)
                    {
                        clean[k++] = ch;
                    }
                }
                // k counts the kept characters, so only that prefix of the buffer becomes the
                // string.
                oValue = new string(clean, 0, k);
            }
            this.m_oValue = oValue;
        }

        [XmlElement("k")]
        public virtual string Key { get { return m_strKey; } set { this.m_iHashCode = null; m_strKey = value; } }

        [XmlElement("c")]
        public string Category { get { return m_strCategory; } set { m_iHashCode = null; m_strCategory = value; } }

        [XmlElement("v")]
        public object Value { get { return m_oValue; } set { m_oValue = value; } }

        /// <summary>
        /// Equality goes by key and category, each compared on its own. A null key or category
        /// counts as empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            StateItem other = obj as StateItem;
            return other != null
                && string.Equals(this.m_strKey ?? "", other.m_strKey ?? "", StringComparison.Ordinal)
                && string.Equals(this.m_strCategory ?? "", other.m_strCategory ?? "", StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // A null key concatenates as empty. Key "ab" with category "c" and key "a" with
            // category "bc" both hash the string "abc", yet they are not Equal.
            if (!m_iHashCode.HasValue)
                m_iHashCode = (m_strKey + (this.m_strCategory == null ? "" : this.m_strCategory)).GetHashCode();

            return m_iHashCode.Value;
        }

        #region IComparable<StateItem> Members

        public int CompareTo(StateItem other)
        {
            // The sort order follows the hash value, not the alphabetical order of the keys.
            // Equal hashes are ordered by key, then by category.
            int result = this.GetHashCode().CompareTo(other.GetHashCode());
            // Hash collisions, like the "abc" pair above, fall back to ordinal key order, so key
            // "a" sorts before key "ab".
            if (result == 0)
                result = string.CompareOrdinal(this.m_strKey ?? "", other.m_strKey ?? "");
            if (result == 0)
                result = string.CompareOrdinal(this.m_strCategory ?? "", other.m_strCategory ?? "");
            return result;
        }

        #endregion
    }
}
