using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace Privitix.Link.DAO
{
    /// <summary>
    /// Reads link_item rows as bags.
    /// </summary>
    public class LinkItemReaderDAOSQL : DAOReaderBase
    {
        private string m_strSQL = null;

        public LinkItemReaderDAOSQL()
        {
        }

        /// <summary>
        /// The items of one application, ordered by name. This is an iterator, so the query runs
        /// when the result is enumerated.
        /// </summary>
        public IEnumerable<LinkItemBag> GetByApplication(int iApplicationID)
        {
            m_strSQL = "SELECT * FROM link_item WHERE application_id = " + iApplicationID + " ORDER BY name";
            foreach (IDataReader reader in Execute())
            {
                yield return new LinkItemBag(GetInteger("link_item_id"), GetInteger("application_id"), GetString("string_id"), GetString("name"));
            }
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
