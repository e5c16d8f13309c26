using System;

using Privitix.Serialization;

namespace Privitix.Directory
{
    /// <summary>
    /// A named value stored for a user in the attribute tables, whatever its type.
    /// </summary>
    [Serialize]
    public abstract class AttributeBase
    {
        private int m_iID;
        private string m_strName;

        protected AttributeBase(int iID, string strName)
        {
            m_iID = iID;
            m_strName = strName;
        }

        /// <summary>
        /// attribute_id of the stored row; 0 for an attribute not read from the database.
        /// </summary>
        public int ID
        {
            get { return m_iID; }
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
        }

        /// <summary>
        /// The value type (int, double, string or bool are stored).
        /// </summary>
        public abstract Type Type
        {
            get;
        }

        /// <summary>
        /// The value, boxed.
        /// </summary>
        public abstract object ValueToObject
        {
            get;
        }
    }

    /// <summary>
    /// An attribute holding a value of type T.
    /// </summary>
    [Serialize]
    public class Attribute<T> : AttributeBase
    {
        private T m_tValue;

        public Attribute(string strName, T tValue)
            : this(0, strName, tValue)
        {
        }

        public Attribute(int iID, string strName, T tValue)
            : base(iID, strName)
        {
            m_tValue = tValue;
        }

        [Serialize]
        public T Value
        {
            get { return m_tValue; }
        }

        public override Type Type
        {
            get { return typeof(T); }
        }

        public override object ValueToObject
        {
            get { return m_tValue; }
        }
    }
}
