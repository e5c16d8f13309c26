/*
 * Business object for one protocol version record, identified by a client name and a version and
 * linked to a protocol ID. The constructor binds a DAO from the factory, and every property reads
 * and writes through that DAO. LoadByVersionAndClientName fills the DAO from the database.
 */
using System;
using Privitix;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net.DAO;
using NLog;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// WelmeRel.net.ProtocolVersion is a BO Class for the WelmeRel.net.ProtocolVersion
    /// (welmerel_protocol_version) DB entity.
    /// </summary>
    public class ProtocolVersion : BOItem
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private ProtocolVersionDAOSQL m_DAO
        {
            get
            {
                return (ProtocolVersionDAOSQL)DaoBaseObject;
            }
        }

        public ProtocolVersion()
        {
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().
                              GetProtocolVersionDAO());
        }

        public virtual void LoadByVersionAndClientName(Version verClient, string strClientName)
        {
            m_DAO.LoadByVersionAndClientName(verClient, strClientName);
        }

        public virtual Version Version
        {
            get
            {
                return m_DAO.Version;
            }
            set
            {
                m_DAO.Version = value;
            }
        }

        public virtual string ClientName
        {
            get
            {
                return m_DAO.ClientName;
            }
            set
            {
                m_DAO.ClientName = value;
            }
        }

        public virtual string ProtocolID
        {
            get
            {
                return m_DAO.ProtocolID;
            }
            set
            {
                m_DAO.ProtocolID = value;
            }
        }

        public override string ToString()
        {
            // For example, the client name "Tracker" with version 1.2 gives "Tracker 1.2".
            return m_DAO.ClientName + " " + m_DAO.Version;
        }

        public override bool Equals(object obj)
        {
            ProtocolVersion pv = (ProtocolVersion)obj;

            // Equal when the client names match exactly and the versions are equal.
            return pv.ClientName == this.ClientName && pv.Version.Equals(this.Version);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
