/*
 * Wraps a single object as a task parameter that XmlSerializer can write and read at the document
 * root. Values are persistent unless the three-argument constructor says otherwise. IsPersitent is
 * get-only and is not serialized, so a deserialized instance comes from the parameterless
 * constructor and is always persistent.
 */
using Privitix.Nmea;
using System.Xml.Serialization;

namespace Privitix.Scheduling.Parameters
{
    // We need XmlRoot, since we serialize at object root.
    [XmlRoot]
    public class GenericParameter : ITaskParameter
    {
        #region Public interface

        public GenericParameter() : this(null)
        {

        }

        public GenericParameter(object value) : this(value, true)
        {

        }

        public GenericParameter(object value, bool bPersistent)
        {
            m_tValue = value;
            m_bPersistent = bPersistent;
        }

        private object m_tValue;
        [XmlElement]
        public object Value
        {
            get { return m_tValue; }
            set { m_tValue = value; }
        }

       
        private bool m_bPersistent;
        public bool IsPersitent
        {
            get { return m_bPersistent; }
        }
        #endregion        
    }
}
