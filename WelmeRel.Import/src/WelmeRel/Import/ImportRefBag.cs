/*
 * Holds one import_ref row in memory: ref id, business-object type, custom id and application
 * GUID. The values are set only by the constructors and exposed through read-only properties.
 * Because this is a struct, default(ImportRefBag) has RefID 0 and null strings; the reader DAO
 * returns this on a miss.
 */
using System;

namespace WelmeRel.Import
{
    #region [ ImportRefBag ]
    /// <summary>
    /// Data structure for representing a row in the import_ref table in-memory
    /// </summary>
    public struct ImportRefBag
    {
        #region Constructors

        /// <summary>
        /// This leaves ApplicationGuid null. When written, a null GUID means the column is not set.
        /// </summary>
        public ImportRefBag(long iRefID, String strRefBOType, String strCustomID)
            : this(iRefID, strRefBOType, strCustomID, null)
        {
        }

        public ImportRefBag(long iRefID, String strRefBOType, String strCustomID, string strApplicationGuid)
        {
            m_iRefID = iRefID;
            m_strRefBOType = strRefBOType;
            m_strCustomID = strCustomID;
            _strApplicationGuid = strApplicationGuid;
        }
        #endregion Constructors

        #region public properties
        #region RefID

        public long RefID
        {
            get
            {
                return m_iRefID;
            }
        }
        #endregion RefID
        #region RefBOType

        public String RefBOType
        {
            get
            {
                return m_strRefBOType;
            }
        }
        #endregion RefBOType
        #region CustomID

        public String CustomID
        {
            get
            {
                return m_strCustomID;
            }
        }
        #endregion CustomID
        #region ApplicationGuid
        public string ApplicationGuid
        {
            get
            {
                return _strApplicationGuid;
            }
        }
        #endregion
        #endregion public properties

        #region private members

        /// <summary>
        /// These are assigned only in the four-argument constructor, so after construction they
        /// change only when the whole struct is replaced.
        /// </summary>
        private long m_iRefID;
        private String m_strRefBOType;
        private String m_strCustomID;
        private string _strApplicationGuid;
        #endregion private members
    }
    #endregion [ ImportRefBag ]
}
