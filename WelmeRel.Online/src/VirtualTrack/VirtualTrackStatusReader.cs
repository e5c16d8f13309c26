/*
 * Business-level reader for virtual track status. It owns a VirtualTrackStatusReaderDAO, and each
 * public method forwards its arguments unchanged to the matching DAO method and returns that
 * result as is. No filtering or caching happens here.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.VirtualTrack.DAO;

namespace WelmeRel.Online.VirtualTrack
{
    public class VirtualTrackStatusReader : BOReaderBase
    {
        public VirtualTrackStatusReader()
        {
            // The DAO property below casts this object back to VirtualTrackStatusReaderDAO, so it
            // must stay of that type or every call will throw an InvalidCastException.
            DaoBaseObject = new VirtualTrackStatusReaderDAO();
        }

        protected VirtualTrackStatusReaderDAO DAO
        {
            get { return (VirtualTrackStatusReaderDAO)DaoBaseObject; }
        }

        public bool IsPeriodDirty(int iChildUserID, DateTime dtFrom, DateTime dtTo)
        {
            return DAO.IsPeriodDirty(iChildUserID, dtFrom, dtTo);
        }

        public IEnumerable<VirtualTrackStatusBag> GetStatusByChildUser(int iChildUserID, DateTime dtFrom, DateTime dtTo)
        {
            return DAO.GetStatusByChildUser(iChildUserID, dtFrom, dtTo);
        }

        //Used to update virtual tracks, only read dirty records
        public IEnumerable<VirtualTrackStatusBag> GetDirtyByParentTrack(int iTrackInfoID)
        {
            return DAO.GetDirtyByParentTrack(iTrackInfoID);
        }

        public IEnumerable<VirtualTrackStatusBag> GetByParentTrack(int iTrackInfoID)
        {
            return DAO.GetByParentTrack(iTrackInfoID);
        }

        /// <summary>
        /// The whole array of parent track ids goes to the DAO in a single call.
        /// </summary>
        public IEnumerable<VirtualTrackStatusBag> GetAllByParentTrackInfoID(int[] arrParentTrackInfoID)
        {
            return DAO.GetAllByParentTrackInfoID(arrParentTrackInfoID);
        }

        /// <summary>
        /// The two lookups below mirror each other: one goes from a parent user to child user ids,
        /// the other from a child user to parent user ids, both within the dtFrom to dtTo window.
        /// </summary>
        public IEnumerable<int> GetChildUserIDByParent(int iParentUserID, DateTime dtFrom, DateTime dtTo)
        {
            return DAO.GetChildUserIDByParent(iParentUserID, dtFrom, dtTo);
        }

        public IEnumerable<int> GetParentUserIDByChild(int iChildUserID, DateTime dtFrom, DateTime dtTo)
        {
            return DAO.GetParentUserIDByChild(iChildUserID, dtFrom, dtTo);
        }
    }
}
