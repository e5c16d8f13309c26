/*
 * Holds an object array as a task parameter that XmlSerializer can write and read at the document
 * root. The parameterless constructor XmlSerializer needs gives a null array marked persistent.
 * ToList casts each element to T, so it throws InvalidCastException on any element of another
 * type, and ArgumentNullException from Array.ConvertAll when the array is null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Privitix.Scheduling.Parameters
{
    // We need XmlRoot, since we serialize at object root.
    [XmlRoot]
    public class ArrayParameter : ITaskParameter
    {
        public ArrayParameter() : this(null)
        {
             
        }

        public ArrayParameter(object[] value) : this(value, true)
        {
        }

        public ArrayParameter(object[] value, bool bPersistent)
        {
            m_bPersistent = bPersistent;
            m_Value = value;
        }

        private object[] m_Value;
        [XmlArray]
        public object[] Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public List<T> ToList<T>()
        {
            T[] convertedInputs = Array.ConvertAll(m_Value,
                                                    new Converter<object, T>((object o) => ((T)o) ));

            return new List<T>(convertedInputs);
        }

        /// <summary>
        /// IsPersitent is get-only, so XmlSerializer does not store it. An instance read back from
        /// XML is persistent, because the parameterless constructor is used.
        /// </summary>
        private bool m_bPersistent;
        public bool IsPersitent
        {
            get { return m_bPersistent; }
        }
    }
}
