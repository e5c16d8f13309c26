/*
 * Describes one link or unlink event for a user and a linkable item in a namespace, with its
 * timestamp and the time the link ends. Records sort by a fixed-width string key built at
 * construction, and the user name and friendly link name are looked up on demand when read.
 */
using System;
using Privitix.Serialization;
using Privitix.Link;
using WelmeRel.Online.Link.DAO;
using System.Security.Cryptography;

namespace WelmeRel.Online.Link
{
    [Serialize]
    public struct LinkRecord : System.IComparable<LinkRecord>
    {
        private int m_iID;
        private LinkNamespace m_ns;
        private int m_iUserID;
        private int m_iLinkID;
        private LinkableType m_linkableType;
        private DateTime m_dtTimestamp;
        private DateTime m_dtEnd;

        private LinkAction m_action;

        private string m_strHash;

        private ILinkable m_linkable;

        /// <summary>
        /// A Link action gets an open end of DateTime.MaxValue, while any other action ends at its
        /// own timestamp; the linkable object is stored after the chained constructor has set it to
        /// null.
        /// </summary>
        public LinkRecord(int iID, LinkNamespace ns, int iUserID, ILinkable linkable,
            DateTime dtTimestamp, LinkAction action)
            : this(iID, ns, iUserID, linkable.ID, LinkableTypeManager.GetLinkableType(linkable),
            dtTimestamp, (action == LinkAction.Link ? DateTime.MaxValue : dtTimestamp), action)
        {
            m_linkable = linkable;
        }


        public LinkRecord(int iID, LinkNamespace ns, int iUserID, int iLinkID, LinkableType linkableType,
            DateTime dtTimestamp, LinkAction action)
            : this(iID, ns, iUserID, iLinkID, linkableType,
            dtTimestamp, (action == LinkAction.Link ? DateTime.MaxValue : dtTimestamp), action)
        {
        }

        public LinkRecord(int iID, LinkNamespace ns, int iUserID, int iLinkID, LinkableType linkableType,
            DateTime dtTimestamp, DateTime dtEnd, LinkAction action)
        {
            m_iID = iID;
            m_ns = ns;
            m_iUserID = iUserID;
            m_iLinkID = iLinkID;
            m_linkableType = linkableType;
            m_dtTimestamp = dtTimestamp;
            m_dtEnd = dtEnd;
            m_action = action;

            m_linkable = null;

            // Each number is zero-padded to a fixed width, 10 digits for IDs and 19 for ticks, so
            // comparing the strings orders records by namespace, user, link, type, timestamp and
            // action; for example, namespace 3 becomes 0000000003 and sorts before 0000000012. The
            // record ID and End are not part of the key.
            m_strHash = ns.ID.ToString("D10") + "_" + iUserID.ToString("D10") + "_" +
                iLinkID.ToString("D10") + "_" + linkableType.ID.ToString("D10") + "_" +
                dtTimestamp.Ticks.ToString("D19") + "_" + ((int)action).ToString();
        }

        [Serialize]
        public int ID
        {
            set
            {
                m_iID = value;
            }
            get
            {
                return m_iID;
            }
        }

        [Serialize]
        public LinkNamespace Namespace { get { return m_ns; } }

        [Serialize]
        public int UserID { get { return m_iUserID; } }

        [Serialize]
        public int LinkID
        {
            get
            {
                // When a linkable object is held, its current ID is returned instead of the ID
                // captured at construction.
                if (m_linkable != null)
                    return m_linkable.ID;
                else
                    return m_iLinkID;
            }
        }

        [Serialize]
        public LinkableType LinkableType { get { return m_linkableType; } }

        [Serialize]
        public DateTime Timestamp { get { return m_dtTimestamp; } }

        [Serialize]
        public DateTime End
        {
            get { return m_dtEnd; }
            set { m_dtEnd = value; }
        }

        [Serialize]
        public LinkAction Action { get { return m_action; } }

        /// <summary>
        /// Retrieves the user name.
        /// </summary>
        [Serialize]
        public string UserName
        {
            get
            {
                // A user ID of zero or less means the record applies to all users; otherwise the
                // user is loaded again on every read.
                if (m_iUserID > 0)
                {
                    GateUser gu = new GateUser();
                    gu.LoadByID(m_iUserID);
                    return gu.Username;
                }
                else
                    return "ALL";
            }
        }

        [Serialize]
        public string LinkFriendlyName
        {
            get
            {
                if (m_linkableType.Equals(LinkableType.Null))
                    return "ALL";
                else
                {
                    // The loaded object is cached in m_linkable, but because LinkRecord is a
                    // struct, the cache lives only in the copy whose getter ran.
                    if (m_linkable == null)
                    {
                        m_linkable = m_linkableType.NewInstance();
                        m_linkable.LoadByID(m_iLinkID);
                    }
                    return m_linkable.FriendlyName;
                }
            }
        }

        #region IComparable<LinkRecord> Members

        public int CompareTo(LinkRecord other)
        {
            // Two records with the same key compare as 0 even if their IDs or End differ.
            return (m_strHash.CompareTo(other.m_strHash));
        }

        #endregion
    }
}
