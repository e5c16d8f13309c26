/*
 * Report parameter that holds an object array and an optional list of int and Guid pairs, both
 * marked for XML and Privitix serialization.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Parameter for the report server
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute()]
    [SerializeAttribute()]
    public class ArrayReportParameter : ReportParameter
    {
        private object[] m_Value;

        public ArrayReportParameter()
        {
        }

        public ArrayReportParameter(object[] value)
        {
            m_Value = value;
        }

        [System.Xml.Serialization.XmlArray()]
        [SerializeAttribute()]
        public object[] Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }
        /// <summary>
        /// Each element is converted with a direct cast, so an element of another type throws
        /// InvalidCastException, and a null array makes Array.ConvertAll throw
        /// ArgumentNullException.
        /// </summary>
        public System.Collections.Generic.List<T> ToList<T>()
        {
            T[] converted = Array.ConvertAll<object, T>(
                m_Value,
                delegate(object o) { return (T)o; });
            return new System.Collections.Generic.List<T>(converted);
        }

        [System.Xml.Serialization.XmlArray()]
        [SerializeAttribute(OmitEmpty=true)]
        public System.Collections.Generic.List<Privitix.Collections.Pair<int, System.Guid>> Guids { get; set; }
    }
}
