/*
 * Reads link items for an application by delegating to a LinkItemReaderDAOSQL object that the
 * constructor stores in the base DaoBaseObject.
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Link.DAO;


namespace Privitix.Link
{
    public class LinkItemReader : BOReaderBase
    {
        /// <summary>
        /// Casts back to the concrete DAO, so it throws if DaoBaseObject later holds another type.
        /// </summary>
        private LinkItemReaderDAOSQL m_DAO
        {
            get { return (LinkItemReaderDAOSQL)this.DaoBaseObject; }
        }


        public LinkItemReader()
        {
            this.DaoBaseObject = new LinkItemReaderDAOSQL();
        }

        public IEnumerable<LinkItemBag> GetByApplication(int iApplicationID)
        {
            return this.m_DAO.GetByApplication(iApplicationID);
        }
    }
}
