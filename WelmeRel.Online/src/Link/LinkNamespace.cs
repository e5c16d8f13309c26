using System;
using System.Collections.Generic;

using Privitix.Directory;
using Privitix.Link;
using Privitix.Message;
using Privitix.Serialization;

namespace WelmeRel.Online.Link
{
    /// <summary>
    /// A link namespace as stored in link_namespace: links (e.g. of drivers to vehicles) are kept
    /// apart per namespace. Instances come from LinkNamespaceCache, so one namespace is one object.
    /// </summary>
    [Serialize]
    public class LinkNamespace
    {
        /// <summary>
        /// The message field of a namespace named X (in the default message namespace) is this
        /// prefix followed by X.
        /// </summary>
        public const string MSG_FIELD_PREFIX = "Link_";

        private int m_iID;
        private string m_strName;
        private int m_iApplicationID;
        private bool m_bAutoLogout;
        private int m_iMessageFieldID;

        public LinkNamespace(int iID, string strName, int iApplicationID, bool bAutoLogout, int iMessageFieldID)
        {
            m_iID = iID;
            m_strName = strName;
            m_iApplicationID = iApplicationID;
            m_bAutoLogout = bAutoLogout;
            m_iMessageFieldID = iMessageFieldID;
        }

        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
        }

        [Serialize]
        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        /// <summary>
        /// Links end at the local midnight of the day they were made.
        /// </summary>
        [Serialize]
        public bool AutoLogout
        {
            get { return m_bAutoLogout; }
        }

        [Serialize]
        public int MessageFieldID
        {
            get { return m_iMessageFieldID; }
        }

        /// <summary>
        /// The message field (kind "links") that holds the current links of this namespace in
        /// users' messages.
        /// </summary>
        public MessageField MessageField
        {
            get
            {
                Privitix.Message.MessageField? msgField = MessageFieldReader.GetReader().FindMessageField(m_iMessageFieldID);
                if (!msgField.HasValue)
                    throw new InvalidOperationException("Message field " + m_iMessageFieldID + " of link namespace '" + m_strName + "' does not exist.");

                return msgField.Value;
            }
        }

        /// <summary>
        /// The periods in which items were linked to users in this namespace, for links active at
        /// some time between dtFrom and dtTo. Empty filter arrays mean all users, items and
        /// linkable types. A period runs from the link to its end (the next record closing it, the
        /// local midnight with AutoLogout, or DateTime.MaxValue while open).
        /// </summary>
        public IEnumerable<LinkPeriod> GetLinkPeriods(DateTime dtFrom, DateTime dtTo, int[] arrUserIDs, int[] arrItemIDs, int[] arrLinkableTypeIDs)
        {
            Privitix.Localization.TimeZone tz = Session.CurrentSession.Locale.TimeZone;
            Dictionary<int, GateUser> dicUsers = new Dictionary<int, GateUser>();
            List<LinkPeriod> listPeriods = new List<LinkPeriod>();

            foreach (LinkRecord record in new LinkRecordReader().GetRelevantRecords(this, arrUserIDs, dtFrom, dtTo))
            {
                if (record.Action != LinkAction.Link || record.LinkableType.Equals(LinkableType.Null))
                    continue;
                if (arrItemIDs.Length > 0 && Array.IndexOf(arrItemIDs, record.LinkID) == -1)
                    continue;
                if (arrLinkableTypeIDs.Length > 0 && Array.IndexOf(arrLinkableTypeIDs, record.LinkableType.ID) == -1)
                    continue;

                DateTime dtEnd = record.End;
                if (m_bAutoLogout)
                {
                    DateTime dtMidnight = tz.ToUniversalTime(tz.ToLocalTime(record.Timestamp).Date.AddDays(1));
                    if (dtMidnight < dtEnd)
                        dtEnd = dtMidnight;
                }

                if (dtEnd <= dtFrom)
                    continue;

                GateUser user;
                if (!dicUsers.TryGetValue(record.UserID, out user))
                {
                    user = new GateUser();
                    user.LoadByID(record.UserID);
                    dicUsers[record.UserID] = user;
                }

                ILinkable item = record.LinkableType.NewInstance();
                item.LoadByID(record.LinkID);

                listPeriods.Add(new LinkPeriod(user, item, this, record.Timestamp, dtEnd));
            }

            return listPeriods;
        }
    }
}
