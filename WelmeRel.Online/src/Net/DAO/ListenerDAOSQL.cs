/*
 * Abstract DAO over the listener table. Its constructor registers that table. LoadByTypeID and
 * LoadByID fill it by one key and throw NotFoundException when nothing comes back. The enabled
 * flag, server port and server address properties read and write the loaded data, so a load has to
 * come before them.
 */
using Privitix.DAO;
using NLog;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Net.DAO
{
    /// <summary>
    /// Loads listeners, based on the database table listener
    /// </summary>
    public abstract class ListenerDAOSQL : TypeInstanceDAOSQL
    {
        #region protected fields

        /// <summary>
        /// The same name is used for registering the table and for every Fill and column access, so
        /// all of them must agree.
        /// </summary>
        private const string m_strTableName = "listener";

        #endregion

        #region public methods

        /// <summary>
        /// Contructor
        /// </summary>
		public ListenerDAOSQL()
		{
			AddTable(m_strTableName);
		}


        /// <summary>
        /// Loads a listener based on the type_id
        /// </summary>
        public void LoadByTypeID(int iTypeID)
        {
            string strSql = "SELECT * FROM listener WHERE type_id = " + iTypeID;

            Fill(strSql, m_strTableName);

            if (IsBaseEmpty)
            {
                // The message starts with the requested ID; for example, type ID 7 gives "7
                // Listener not found".
                throw new Privitix.DAO.NotFoundException(iTypeID + " Listener not found");
            }
        }
        /// <summary>
        /// Loads a listener based on the listener_id
        /// </summary>
        public override void LoadByID(int iID)
        {
            string strSql = "SELECT * FROM listener WHERE listener_id = " + iID;

            Fill(strSql, m_strTableName);

            if (IsBaseEmpty)
			{
				// Same emptiness check as the type lookup, so callers get NotFoundException rather
				// than an empty DAO.
				throw new Privitix.DAO.NotFoundException(iID + " Listener not found");
			}
        }

        #endregion




        #region public properties

        public  bool Enabled
        {
            // Accessors name the table explicitly because this DAO registers its table by name
            // through AddTable.
            get { return GetBool(m_strTableName,"enabled"); }
            set { SetBool(m_strTableName,"enabled", value); }
        }



        public int ServerPort
        {
            get { return GetInteger(m_strTableName, "server_port"); }
            set { SetInteger(m_strTableName, "server_port", value); }
        }



        public string ServerAddress
        {
            get { return GetString(m_strTableName, "server_address"); }
            set { SetString(m_strTableName, "server_address", value); }
        }




        #endregion

    }
}
