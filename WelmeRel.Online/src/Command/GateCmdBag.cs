/*
 * Describes gate commands and reads them from storage. GateCmdBag is a serializable record of one
 * command, and GateCmdBagReader fetches such records through a DAO taken from the gate DAO
 * factory. Each reader method forwards its arguments unchanged to the DAO and returns its result.
 */
using Privitix.Serialization;
using Privitix.Nmea;
using Privitix.Collections;
using Privitix.DAO;
using System.Reflection;
using Privitix.Functional.Linq;
using Privitix.Reflection;
using Privitix.Localization;
using NLog;

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// Serialized under the element name GateCommand; ID is written as id and the other properties
    /// under their default names.
    /// </summary>
    [Serialize("GateCommand")]
    public class GateCmdBag
    {
        /// <summary>
        /// Only the constructor assigns these private fields and the properties have no setters, so
        /// a bag never changes once built.
        /// </summary>
        int m_iID;
        string m_strName;
        string m_strLocalName;
        string m_strDescription;
        string m_strNamespace;
        bool m_bOutgoing;
        bool m_bSpecial;
        string m_strTransport;
        int m_iAliasID;

        /// <summary>
        /// Shorter form for commands without an alias; AliasID is set to 0.
        /// </summary>
        public GateCmdBag(int iID, string strName, string strLocalName, string strDescription, string strNamespace,
            bool bOutgoing, bool bSpecial, string strTransport)
            : this(iID, strName, strLocalName, strDescription, strNamespace, bOutgoing, bSpecial, strTransport, 0)
        {
        }

        public GateCmdBag(int iID, string strName, string strLocalName, string strDescription, string strNamespace, 
            bool bOutgoing, bool bSpecial, string strTransport, int iAliasID)
        {
            m_iID = iID;
            m_strName = strName;
            m_strLocalName = strLocalName;
            m_strDescription = strDescription;
            m_strNamespace = strNamespace;
            m_bOutgoing = bOutgoing;
            m_bSpecial = bSpecial;
            m_strTransport = strTransport;
            m_iAliasID = iAliasID;
        }

        [Serialize("id")]
        public int ID {get { return m_iID; }}

        [Serialize]
        public string Name { get { return m_strName; } }

        [Serialize]
        public string LocalName { get { return m_strLocalName; } }

        [Serialize]
        public string Description { get { return m_strDescription; } }

        [Serialize]
        public string Namespace { get { return m_strNamespace; } }

        [Serialize]
        public bool Outgoing { get { return m_bOutgoing; } }

        [Serialize]
        public bool Special { get { return m_bSpecial; } }

        [Serialize]
        public string Transport { get { return m_strTransport; } }

        [Serialize]
        public int AliasID { get { return m_iAliasID; } }
    }

    public class GateCmdBagReader : BOReaderBase
    {
        public GateCmdBagReader()
        {
            // The DAO must be set here because m_DAO casts DaoBaseObject to GateCmdBagReaderDAO on
            // every call.
            DaoBaseObject = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetGateCmdBagReaderDAO();
        }

        /// <summary>
        /// Gets and sets the language module directly on the DAO; the reader keeps no copy of its
        /// own.
        /// </summary>
        public Language.Module LangModule
        {
            get { return m_DAO.LangModule; }
            set { m_DAO.LangModule = value; }
        }

        /// <summary>
        /// bExcludeSpecial is passed to the DAO as is, so any filtering of special commands happens
        /// there, not in this class.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GateCmdBag> GetByDevice(int iDevice, bool bExcludeSpecial)
        {
            return m_DAO.GetByDevice(iDevice, bExcludeSpecial);
        }

        public int GetNumInstances(GateCmd cmd)
        {
            return m_DAO.GetNumInstances(cmd);
        }

        public System.Collections.Generic.IEnumerable<GateCmdBag> GetAllCommands()
        {
            return m_DAO.GetAllCommands();
        }

        /// <summary>
        /// The cast throws InvalidCastException if DaoBaseObject holds any other DAO type.
        /// </summary>
        DAO.GateCmdBagReaderDAO m_DAO { get { return (DAO.GateCmdBagReaderDAO)DaoBaseObject; } }
    }
}
