/*
 * A business-layer writer over import_ref that passes calls to ImportRefWriterDAO. The application
 * GUID given at construction is stored once and used by every Save, while the Remove calls do not
 * filter by GUID.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;

namespace WelmeRel.Import
{
    #region [ ImportRefWriter ]
    public class ImportRefWriter : BOBase
    {
        #region [ Constructor: ImportRefWriter() ]
        /// <summary>
        /// Creates a ImportRefWriter
        /// </summary>
        public ImportRefWriter()
        {
            SetDaoObject(new DAO.ImportRefWriterDAO());
        }

        #region ImportRefWriter(string strApplicationGuid)
        /// <summary>
        /// The GUID given here applies to every later Save on this instance.
        /// </summary>
        public ImportRefWriter(string strApplicationGuid)
            : this()
        {
            _strApplicationGuid = strApplicationGuid;
        }
        #endregion
 
 
        #endregion [ Constructor: ImportRefWriter() ]
 
        protected virtual DAO.ImportRefWriterDAO DAO
        {
            get { return (DAO.ImportRefWriterDAO)DaoBaseObject; }
        }

        #region [ Save ]
        /// <summary>
        /// With no GUID set, the row for this id and type is replaced whatever its stored GUID, and
        /// the new row leaves the column unset.
        /// </summary>
        public void Save(long iRefID, String strRefBOType, String strCustomID)
        {
            DAO.Save(iRefID, strRefBOType, strCustomID, _strApplicationGuid);
        }
        #endregion 

        #region [ Remove ]
        public void Remove(long iRefID, String strRefBOType)
        {
            DAO.Remove(iRefID, strRefBOType);
        }
        #endregion [ Remove ]

        #region Remove
        public void Remove(long[] arrRefIDs, String strRefBOType)
        {
            DAO.Remove(arrRefIDs, strRefBOType);
        }
        #endregion Remove
        /// <summary>
        /// This stays null when the parameterless constructor is used.
        /// </summary>
        private string _strApplicationGuid = null;
    }
    #endregion [ ImportRefWriter ]
}
