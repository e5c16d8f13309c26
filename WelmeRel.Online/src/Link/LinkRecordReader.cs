using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;

using Privitix.DAO;

using WelmeRel.Online.Link.DAO;

using Privitix.Link;
using Privitix.Directory;
using Privitix.Localization;

namespace WelmeRel.Online.Link
{
    public class LinkRecordReader : BOReaderBase
    {
        public LinkRecordReader()
        {
            this.DaoBaseObject = new LinkRecordReaderDAOSQL();
        }

        /// <summary>
        /// Provides type safe access to DAO.
        /// </summary>
        private LinkRecordReaderDAOSQL m_DAO
        {
            get
            {
                return (LinkRecordReaderDAOSQL)DaoBaseObject;
            }
        }

        /// <summary>
        /// Get all link records that can potentially be relevant. The list will then have to be
        /// filtered based on flags in the namespace.
        /// </summary>
        public List<LinkRecord> GetRelevantRecords(LinkNamespace ns, int[] arrUserIDs, DateTime dtFrom, DateTime dtTo)
        {
            // Copied into a new list so records active at dtFrom can be appended.
            List<LinkRecord> result = new List<LinkRecord>(m_DAO.GetRelevantRecords(ns, arrUserIDs, dtFrom, dtTo));

            // An empty user array queries with user ID 0; the array must not be null. Unlinks are
            // excluded, and the namespace's AutoLogout flag and the current session's time zone
            // are passed on.
            if (arrUserIDs.Length == 0)
            {
                // If any of the requested users does not have a link at the time, the link to use is the previous newest that
                // has ended after dtFrom. If no such exist, then no link should be shown.
                foreach (LinkRecord rec in GetActiveLinkRecordsAtTimestamp
                    (ns.ID, 0, dtFrom, false, ns.AutoLogout, Session.CurrentSession.Locale.TimeZone))
                {
                    // Records already returned by the period query are skipped by ID, so each
                    // appears once.
                    if (result.FindIndex(y => y.ID == rec.ID) == -1)
                    {
                        result.Add(rec);
                    }
                }
            }
            else
            {
                // One lookup per requested user, each a separate DAO call; the duplicate check
                // scans the whole result every time.
                Array.ForEach(arrUserIDs, iUserID => {
                    // If any of the requested users does not have a link at the time, the link to use is the previous newest that
                    // has ended after dtFrom. If no such exist, then no link should be shown.
                    foreach (LinkRecord rec in GetActiveLinkRecordsAtTimestamp
                        (ns.ID, iUserID, dtFrom, false, ns.AutoLogout, Session.CurrentSession.Locale.TimeZone))
                    {
                        if (result.FindIndex(y => y.ID == rec.ID) == -1)
                        {
                            result.Add(rec);
                        }
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Get all the link records that are relevant at a specific timestamp.
        /// </summary>
        public IEnumerable<LinkRecord> GetActiveLinkRecordsAtTimestamp(int iNamespaceID, int iUserID,
            DateTime dtTimestamp, bool bIncludeUnlinks, bool bAutoLogout, Privitix.Localization.TimeZone tz)
        {
            return m_DAO.GetActiveLinkRecordsAtTimestamp(iNamespaceID,
                iUserID, dtTimestamp, bIncludeUnlinks, bAutoLogout, tz);
        }

        public LinkRecord GetContainerAtTimestamp(int iNamespaceID, int iLinkID, LinkableType linkableType,
            DateTime dtTimestamp, bool bAutoLogout, Privitix.Localization.TimeZone tz)
        {
            return m_DAO.GetContainerAtTimestamp(iNamespaceID, iLinkID, linkableType.ID, dtTimestamp, bAutoLogout, tz);
        }

        public List<KeyValuePair<int, int>> GetLinksStartedInPeriod(LinkNamespace ns, int iUserID,
            DateTime dtStart, DateTime dtEnd)
        {
            return m_DAO.GetLinksStartedInPeriod(ns, iUserID, dtStart, dtEnd);
        }

        public DateTime GetMaxEnd(int iNamespaceID, int iUserID, int iLinkID, LinkableType linkableType,
            DateTime dtTimestamp)
        {
            return m_DAO.GetMaxEnd(iNamespaceID, iUserID, iLinkID, linkableType.ID, dtTimestamp);
        }

        /// <summary>
        /// Get list of records with end date within given values.
        /// </summary>
        public List<LinkRecord> GetRecordsEndingWithinPeriod(int iApplicationID, int iNamespaceID,
            DateTime dtEndFrom, DateTime dtEndTo)
        {
            return new List<LinkRecord>(m_DAO.GetRecordsEndingWithinPeriod(iApplicationID, iNamespaceID,
                dtEndFrom, dtEndTo));
        }
    }
}
