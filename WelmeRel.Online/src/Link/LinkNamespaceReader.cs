using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Link.DAO;


namespace WelmeRel.Online.Link
{
    public class LinkNamespaceReader : BOReaderBase
    {
        public LinkNamespaceReader()
        {
            DaoBaseObject = new LinkNamespaceReaderDAOSQL();
        }

        /// <summary>
        /// Provides type safe access to DAO.
        /// </summary>
        private LinkNamespaceReaderDAOSQL m_DAO
        {
            get
            {
                return (LinkNamespaceReaderDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Get all link namespaces with the given name.
        /// </summary>
        public List<LinkNamespace> GetByName(string strName)
        {
            // Names are not unique across applications, so this may return several namespaces; the
            // writer counts them before removing the shared message field.
            return m_DAO.GetByName(strName);
        }

        public List<LinkNamespace> GetAll()
        {
            return m_DAO.GetAll();
        }
    }
}
