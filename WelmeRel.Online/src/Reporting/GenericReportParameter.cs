/*
 * Report parameter that wraps one untyped value and an optional Guid, both written as XML
 * elements; the Guid is marked OmitEmpty.
 */
using System;
using Privitix.Serialization;

namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    [SerializeAttribute()]
    public class GenericReportParameter : ReportParameter
    {
        object m_tValue;

        public GenericReportParameter()
        {
        }

        public GenericReportParameter(object value)
        {
            m_tValue = value;
        }

        [System.Xml.Serialization.XmlElement()]
        [SerializeAttribute()]
        public object Value
        {
            get
            {
                return m_tValue;
            }
            set
            {
                m_tValue = value;
            }
        }

        [System.Xml.Serialization.XmlElement()]
        [SerializeAttribute(OmitEmpty = true)]
        public Guid? Guid { get; set; }
    }
}
