using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;
using NLog;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// A class that can find devices using different search queries.
	/// </summary>
	public class DeviceSearch : Privitix.DAO.BOSearch
	{
        /// <summary>
        /// The cast assumes the DAO set in the constructor is a DeviceSearchDAOSQL; any other DAO
        /// type makes every search throw InvalidCastException.
        /// </summary>
        private DeviceSearchDAOSQL m_searchDAO { get { return (DeviceSearchDAOSQL)DaoBaseObject; } }

		/// <summary>
		/// Class constructor.
		/// </summary>
		public DeviceSearch()
		{
            // The DAO must be set here, before any Load call, because m_searchDAO reads it through
            // the base class.
            GateDAOFactory factory = GateDAOFactory.GetDAOFactory();
            SetDaoObject(factory.GetDeviceSearchDAO());
		}

        /// <summary>
        /// Load devices owned by specified user.
        /// </summary>
        /// <param name="iUserID">The ID of the user.</param>
        public virtual void LoadByUserID(int iUserID)
        {
            // Results are loaded into the DAO-backed search object; nothing is returned from this
            // call.
            m_searchDAO.LoadByUserID(iUserID);
        }

		#region Member Variables

		/// <summary>
		/// Used to perform log operations.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		#endregion // Member Variables

	}
}
