/*
 * Search object that loads applications through the search DAO: all of them, by user, or by one or
 * more BO types. Call one Load method before reading Applications, which returns whatever the DAO
 * last loaded.
 */
using System.Collections.Generic;

using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Serialization;

namespace Privitix.Directory
{
    [Serialize()]
    public class ApplicationSearch : BOSearch
    {
        private ApplicationSearchDAOSQL m_searchDAO { get { return (ApplicationSearchDAOSQL)DaoBaseObject; } }

        public ApplicationSearch()
        {
            DirDAOFactory fact = DirDAOFactory.GetDAOFactory();
            SetDaoObject(fact.GetApplicationSearchDAO());
        }

        public virtual void LoadApplications()
        {
            m_searchDAO.LoadApplications();

        }

        public virtual void LoadApplicationsByUser(User user)
        {
            m_searchDAO.LoadApplicationsByUser(user.ID);

        }

        /// <summary>
        /// Same query as LoadApplicationsByUser, but it takes the user ID directly, so no User
        /// object is needed.
        /// </summary>
        public virtual void LoadApplicationByUser(int iUserID)
        {
            m_searchDAO.LoadApplicationsByUser(iUserID);

        }

        public virtual void LoadApplicationsByBoType(string strBoType) {
            m_searchDAO.LoadApplicationsByBoType(strBoType);
        }

        /// <summary>
        /// Array form of the BO type filter, handed to the DAO as given.
        /// </summary>
        public virtual void LoadApplicationsByBoType(string[] arrBoType) {
            m_searchDAO.LoadApplicationsByBoType(arrBoType);
        }

        [Serialize()]
        public IEnumerable<Application> Applications
        {
            get
            {
                return m_searchDAO.Applications;
            }
        }
    }
}
