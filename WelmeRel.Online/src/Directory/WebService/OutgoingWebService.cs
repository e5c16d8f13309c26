/*
 * Exposes one stored outgoing web-service record as read/write properties: namespace, URL,
 * username, password, call interval, timeout and two custom values. Each property passes straight
 * through to the DAO object the factory supplies in the constructor.
 */
using Privitix.DAO;
using WelmeRel.Online.Directory.WebService.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Directory.WebService
{
    public class OutgoingWebService : BOItem
    {
        public OutgoingWebService()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetOutgoingWebServiceDAO());
        }

        public string Namespace
        {
            get { return m_DAO.Namespace; }
            set { m_DAO.Namespace = value; }
        }

        public string Url
        {
            get { return m_DAO.Url; }
            set { m_DAO.Url = value; }
        }

        public string Username
        {
            get { return m_DAO.Username; }
            set { m_DAO.Username = value; }
        }

        public string Password
        {
            get { return m_DAO.Password; }
            set { m_DAO.Password = value; }
        }

        public double CallInterval
        {
            get { return m_DAO.CallInterval; }
            set { m_DAO.CallInterval = value; }
        }
        public string CustomString
        {
            get { return m_DAO.CustomString; }
            set { m_DAO.CustomString = value; }
        }

        public long CustomLong
        {
            get { return m_DAO.CustomLong; }
            set { m_DAO.CustomLong = value; }
        }

        public int Timeout
        {
            get { return m_DAO.Timeout; }
            set { m_DAO.Timeout = value; }
        }
        #region IDAOBaseClass Members

        private OutgoingWebServiceDAOSQL m_DAO
        {
            // Cast on each access, so every property depends on the factory having supplied an
            // OutgoingWebServiceDAOSQL; any other type throws InvalidCastException.
            get { return (OutgoingWebServiceDAOSQL)this.DaoBaseObject; }
        }
        #endregion
    }
}
