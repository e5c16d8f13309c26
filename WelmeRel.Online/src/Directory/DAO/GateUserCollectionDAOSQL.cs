/*
 * Extends the user collection loader with the gate_user table: the constructor registers that
 * table after the base tables, and each collection load fills it with the gate rows of the
 * requested user IDs, ordered by user_id.
 */
using Privitix.Directory.DAO;
using System.Data.SqlClient;
using System.Text;

namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Base class for SQL implementations of <see cref="Privitix.Directory.DAO.UserCollectionDAO"/>.
    /// </summary>
    public abstract class GateUserCollectionDAOSQL : UserCollectionDAOSQL
    {
        /// <summary>
        /// AddTable runs after the base constructor, so gate_user follows the tables it registered.
        /// </summary>
        protected GateUserCollectionDAOSQL() : base()
        {
            // NOTE!! the order of the added tables are important.
            AddTable(m_strTableName);
        }

        private const string m_strTableName = "gate_user";
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override void OnLoadCollection(int[] arrID)
		{
            int iNumberOfUsers = arrID.Length;
			// An empty ID array issues no query and leaves gate_user unfilled.
			if (iNumberOfUsers > 0)
			{
                StringBuilder strbUserIDList = new StringBuilder();
                strbUserIDList.Append(arrID[0]);
                for (int i = 0 ; i < iNumberOfUsers; ++i)
                {
                    strbUserIDList.Append(",");
                    strbUserIDList.Append(arrID[i]);
                }

                string strSQL = "SELECT * FROM " + m_strTableName + " WHERE user_id IN (" + strbUserIDList.ToString() + ") ORDER BY user_id";
                // Load gate specific data.
                Fill(strSQL, m_strTableName);
			}
		}
    }
}
