using System;
using WelmeRel.Online.DriverID.DAO;
using Privitix.Directory;
using WelmeRel.Online.DAO;
using System.Collections.Generic;

namespace WelmeRel.Online.DriverID
{
    /// <summary>
    /// Represents a driver ID status bag object.
    /// </summary>
    public class DriverIDStatusBag
    {
        private int m_iParentUserID = -1;
        private int m_iChildUserID = -1;
        GateUser m_ChildUser = null;

        /// <summary>
        /// Constructs a new object.
        /// </summary>
        /// <param name="iParentUserID">The parent user ID.</param>
        /// <param name="iChildUserID">The child user ID.</param>
        public DriverIDStatusBag(int iParentUserID, int iChildUserID)
        {
            m_iParentUserID = iParentUserID;
            m_iChildUserID = iChildUserID;
        }

        /// <summary>
        /// Gets the parent user ID.
        /// </summary>
        public int ParentUserID
        {
            get { return m_iParentUserID; }
        }

        /// <summary>
        /// Gets the child user ID.
        /// </summary>
        public int ChildUserID
        {
            get { return m_iChildUserID; }
        }
        /// <summary>
        /// Gets the child user.
        /// </summary>
        public GateUser ChildUser
        {
            get
            {
                // Lazily loaded once and marked IsDriver, so notifiers handling it skip
                // driver-specific logic.
                if (m_ChildUser == null)
                {
                    m_ChildUser = new GateUser();
                    m_ChildUser.LoadByID(ChildUserID);
                    m_ChildUser.IsDriver = true;
                }
                return m_ChildUser;
            }
        }
    }

    /// <summary>
    /// Caches one parent's current driver until ResetCurrentDriver is called.
    /// </summary>
    internal class DriverIDStatusCache
    {
        private bool m_bHasCurrent = false;
        private DriverIDStatusBag m_currentDriverInfo = null;

        /// <summary>
        /// Gets the current driver.
        /// </summary>
        /// <param name="iParentUserID">The parent user ID.</param>
        /// <returns>A driver ID status bag object.</returns>
        internal DriverIDStatusBag GetCurrentDriver(int iParentUserID)
        {            
            // Once m_bHasCurrent is set, the cached bag is returned even for a different
            // iParentUserID, until ResetCurrentDriver is called. A null bag counts as a cached "no
            // driver".
            if (!m_bHasCurrent && (m_currentDriverInfo == null || m_currentDriverInfo.ParentUserID != iParentUserID))
            {
                DriverIDStatusWriter dw = new DriverIDStatusWriter();
                dw.LoadByParentUserID(iParentUserID);

                m_currentDriverInfo = dw.ToBag();
                m_bHasCurrent = true;
            }

            return m_currentDriverInfo;
        }

        /// <summary>
        /// Resets the current driver.
        /// </summary>
        internal void ResetCurrentDriver()
        {
            m_bHasCurrent = false;
            m_currentDriverInfo = null;
        }
    }

    /// <summary>
    /// Represents a driver ID status reader.
    /// </summary>
    public class DriverIDStatusReader : Privitix.DAO.BOReaderBase
    {
        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public DriverIDStatusReader()
            : base()
        {
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetDriverIDStatusReaderDAO();
        }

        private DriverIDStatusReaderDAO m_DAO
        {
            get { return (DriverIDStatusReaderDAO) DaoBaseObject; }
        }

        /// <summary>
        /// Gets all the current driver ID status.
        /// </summary>
        /// <returns>The driver ID status bags.</returns>
        public IEnumerable<DriverIDStatusBag> GetAll()
        {
            return m_DAO.GetAll();
        }
    }

    /// <summary>
    /// Writes driver ID status.
    /// </summary>
    public class DriverIDStatusWriter : Privitix.DAO.BOItem
    {
        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public DriverIDStatusWriter()
        {
            SetDaoObject(new DriverIDStatusWriterDAO());
        }

        /// <summary>
        /// Gets the DAO.
        /// </summary>
        protected virtual DriverIDStatusWriterDAO DAO
        {
            get { return (DriverIDStatusWriterDAO) DaoBaseObject; }
        }
        /// <summary>
        /// Gets or sets the parent user ID.
        /// </summary>
        public int ParentUserID
        {
            get { return DAO.ParentUserID; }
            set { DAO.ParentUserID = value; }
        }
        /// <summary>
        /// Gets or sets the child user ID.
        /// </summary>
        public int ChildUserID
        {
            get { return DAO.ChildUserID; }
            set { DAO.ChildUserID = value; }
        }
        /// <summary>
        /// Loads by the parent user ID.
        /// </summary>
        /// <param name="iParentUserID">The parent user ID.</param>
        public void LoadByParentUserID(int iParentUserID)
        {
            DAO.LoadByParentUserID(iParentUserID);
            
            // ParentUserID is set after loading so that an unsaved row created by Update is keyed
            // to this vehicle.
            ParentUserID = iParentUserID;
        }
        /// <summary>
        /// Loads by the child user ID.
        /// </summary>
        /// <param name="iChildUserID">The child user ID.</param>
        public void LoadByChildUserID(int iChildUserID)
        {
            DAO.LoadByChildUserID(iChildUserID);
        }

        /// <summary>
        /// Gets the parent ID by the child user id.
        /// </summary>
        /// <param name="iChildUserID">The child user ID.</param>
        /// <returns>The parent user ID, or 0 if none.</returns>
        public static int GetParent(int iChildUserID)
        {
            DriverIDStatusWriterDAO dao = new DriverIDStatusWriterDAO();            

            // Assumes at most one row per child. A missing row yields 0, which callers treat as
            // "not assigned".
            return (int)Convert.ToInt64(dao.ExecuteScalar("SELECT parent_user_id FROM driver_id_status WHERE child_user_id = " + iChildUserID));
        }

        /// <summary>
        /// Converts this writer object into a driver ID status bag.
        /// </summary>
        /// <returns>A driver ID status bag.</returns>
        public DriverIDStatusBag ToBag()
        {
            // Returns null unless both IDs are positive, so rows that were unloaded or only half
            // set read as "no driver".
            return (ParentUserID > 0 && ChildUserID > 0) ?
                new DriverIDStatusBag(ParentUserID, ChildUserID) : null;
        }

        /// <summary>
        /// Removes every assignment in which the user is either the vehicle or the driver, and
        /// returns the number of rows deleted.
        /// </summary>
        public static int CleanupUser(int iUserID)
        {
            DriverIDStatusWriterDAO dao = new DriverIDStatusWriterDAO();

            return dao.ExecuteNonQuery(string.Format("DELETE FROM driver_id_status WHERE parent_user_id = {0} OR child_user_id = {0}", iUserID));
        }
    }

}
