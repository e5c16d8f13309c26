using System;

namespace Privitix.DAO
{
    /// <summary>
    /// This is the Base class for a BO Reader
    /// </summary>
    public class BOReaderBase
    {
        #region Private Variables
        /// <summary>
        /// Holds the DAO reader that subclasses set and read through DaoBaseObject.
        /// </summary>
        DAOReaderBase m_daoReaderBaseObject = null;
        #endregion
        #region Constructor
        public BOReaderBase()
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// Returns the Data Access Object as good as we can
        /// </summary>
        protected DAOReaderBase DaoBaseObject
        {
            get
            {
                return m_daoReaderBaseObject;
            }
            set
            {
                m_daoReaderBaseObject = value;
            }
        }
        #endregion
    }
}
