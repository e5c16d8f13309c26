/*
 * Names a value that a resolver can supply: a name paired with a type, with equality and hashing
 * based on a hash of both that the constructor computes once.
 */
using System;

namespace WelmeRel.Reporting.v3.Provider
{
    public struct DataField
    {
        #region Private Fields
        /// <summary>
        /// The default value has a null name and type and a hash of 0, which is what IsEmpty tests.
        /// </summary>
        private static readonly DataField m_Empty = new DataField();
        private string m_strName;
        private Type m_Type;
        private int m_iHash ;
        #endregion

        #region Constructors
        public DataField(string strName, Type type)
        {
            m_strName = strName;
            m_Type = type;
            // Both name and type must be non-null here, since both are hashed.
            m_iHash = m_strName.GetHashCode() ^ m_Type.GetHashCode();
        }

        #endregion

        #region Public Properties
        public string Name
        {
            get{
                return m_strName;
            }
        }

        public Type DataType
        {
            get { 
                return m_Type; 
            }
        }
        #endregion

        #region Hash / Equals & ==
        public override bool Equals(object obj)
        {
            // Two fields are equal when their stored hashes match, e.g. ("Condition", bool) equals
            // any other ("Condition", bool).
            return obj is DataField && this.GetHashCode() == obj.GetHashCode();
        }
        public override int GetHashCode()
        {

            return m_iHash;

        }
        #endregion

        #region public operators
        public override string ToString()
        {
            return this.IsEmpty() ? "DataField.Empty" : string.Format("{0} {1}", m_strName, m_Type);
        }

        public bool IsEmpty()
        {
            return m_iHash == 0;
        }

        public static DataField Empty
        {
            get { 
                return m_Empty ;
            }
        }
        #endregion

    }
}
