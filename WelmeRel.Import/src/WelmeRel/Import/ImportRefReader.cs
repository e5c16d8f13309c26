/*
 * A business-layer reader over import_ref that passes each call straight to ImportRefReaderDAO.
 * The constructor stores the DAO in DaoBaseObject, and the DAO property casts it back for each
 * call.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;

namespace WelmeRel.Import
{
    #region [ ImportRefReader ]
    public class ImportRefReader : BOReaderBase
    {

        #region [ Constructor: ImportRefReader() ]
        /// <summary>
        /// Creates a ImportRefReader
        /// </summary>
        public ImportRefReader()
        {
            DaoBaseObject = new DAO.ImportRefReaderDAO();
        }
        #endregion [ Constructor: ImportRefReader() ]

        /// <summary>
        /// The cast throws InvalidCastException if DaoBaseObject has been replaced by something
        /// other than an ImportRefReaderDAO.
        /// </summary>
        protected virtual DAO.ImportRefReaderDAO DAO
        {
            get { return (DAO.ImportRefReaderDAO)DaoBaseObject; }
        }

        #region [ GetByRefBOType ]
        /// <summary>
        /// The sequence is lazy: the query runs only when it is enumerated.
        /// </summary>
        public IEnumerable<ImportRefBag> GetByRefBOType(String strRefBOType)
        {
            return DAO.GetByRefBOType(strRefBOType);
        }
        #endregion 

        #region GetByIDAndRefBOType
        
        /// <summary>
        /// A miss returns a bag with RefID 0.
        /// </summary>
        public ImportRefBag GetByIDAndRefBOType(long lRefID, String strRefBOType)
        {
            return DAO.GetByIDAndRefBOType(lRefID, strRefBOType);
        }
        #endregion GetByIDAndRefBOType

        #region GetByCustomID

        public ImportRefBag GetByCustomID(String strRefBOType, String strCustomID)
        {
            return DAO.GetByCustomID(strRefBOType, strCustomID);
        }
        #endregion GetByCustomID
        #region GetByCustomIDAndApplicationGuid
        /// <summary>
        /// A null or empty GUID matches rows whose stored GUID is NULL or empty.
        /// </summary>
        public ImportRefBag GetByCustomIDAndApplicationGuid(String strRefBOType, String strCustomID, String strApplicationGuid)
        {
            return DAO.GetByCustomIDAndApplicationGuid(strRefBOType, strCustomID, strApplicationGuid);
        }
        #endregion
    }
    #endregion [ ImportRefReader ]
}
