/*
 * Business object for virtual track status records. The instance properties keep no values of
 * their own: each get and set goes straight to the VirtualTrackStatusWriterDAO created in the
 * constructor, and Load fills that DAO by its five keys. The static Clear, ClearVirtualTrackStatus
 * and SetDirty helpers each create a fresh DAO for every call, so they never read or change any
 * instance's state. The shorter overloads fill in 0 for the child user id and
 * VirtualTrackKind.Undefined for the kind.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.VirtualTrack.DAO;
using WelmeRel.Online.Notification;

namespace WelmeRel.Online.VirtualTrack
{
    public class VirtualTrackStatusWriter : BOItem
    {
        public VirtualTrackStatusWriter()
        {
            // The DAO property casts DaoBaseObject to VirtualTrackStatusWriterDAO, so the object
            // given here must be of that type for the properties to work.
            SetDaoObject(new VirtualTrackStatusWriterDAO());
        }

        /// <summary>
        /// It is virtual, so a subclass can return a different writer DAO of this type.
        /// </summary>
        protected virtual VirtualTrackStatusWriterDAO DAO
        {
            get { return (VirtualTrackStatusWriterDAO)DaoBaseObject; }
        }

        /// <summary>
        /// A value set here is written to the DAO and read back from it, so it shows whatever the
        /// DAO currently holds.
        /// </summary>
        public int ParentTrackInfoID
        {
            get { return DAO.ParentTrackInfoID; }
            set { DAO.ParentTrackInfoID = value; }
        }

        public int ParentUserID
        {
            get { return DAO.ParentUserID; }
            set { DAO.ParentUserID = value; }
        }

        public int ChildUserID
        {
            get { return DAO.ChildUserID; }
            set { DAO.ChildUserID = value; }
        }

        public string TrackCategoryID
        {
            get { return DAO.TrackCategoryID; }
            set { DAO.TrackCategoryID = value; }
        }

        public int CleanCount
        {
            get { return DAO.CleanCount; }
            set { DAO.CleanCount = value; }
        }

        public VirtualTrackKind Kind
        {
            get { return DAO.Kind; }
            set { DAO.Kind = value; }
        }

        public int EventExpressionEvaluatorID
        {
            get { return DAO.EventExpressionEvaluatorID; }
            set { DAO.EventExpressionEvaluatorID = value; }
        }

        //Do not call this method in a loop
        public void Load(int iParentTrackInfoID, int iParentUserID, int iChildUserID, string strTrackCategoryID, int iEventExpressionEvaluatorID)
        {
            // The keys are passed to the DAO in the same order they arrive.
            DAO.Load(iParentTrackInfoID, iParentUserID, iChildUserID, strTrackCategoryID, iEventExpressionEvaluatorID);
        }

        /// <summary>
        /// Unlike ClearVirtualTrackStatus, this returns no count.
        /// </summary>
        public static void Clear(int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            dao.Clear(iParentTrackInfoID, iChildUserID, strTrackCategoryID);
        }

        public static void Clear(int iParentTrackInfoID, string strTrackCategoryID)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            // Sends 0 as the child user id.
            dao.Clear(iParentTrackInfoID, 0, strTrackCategoryID);
        }


        public static int ClearVirtualTrackStatus(int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID, VirtualTrackKind kind)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            // Returns the DAO's integer result without changing it.
            return dao.ClearVirtualTrackStatus(iParentTrackInfoID, iChildUserID, strTrackCategoryID, kind);
        }

        public static int ClearVirtualTrackStatus(int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            // Sends VirtualTrackKind.Undefined as the kind.
            return dao.ClearVirtualTrackStatus(iParentTrackInfoID, iChildUserID, strTrackCategoryID, VirtualTrackKind.Undefined);
        }

        public static int ClearVirtualTrackStatus(int iParentTrackInfoID, string strTrackCategoryID)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            // Sends both 0 for the child user id and VirtualTrackKind.Undefined.
            return dao.ClearVirtualTrackStatus(iParentTrackInfoID, 0, strTrackCategoryID, VirtualTrackKind.Undefined);
        }

        /// <summary>
        /// Set status dirty for the given user and from given time to max long
        /// usually used when deprecated data is deleted
        /// </summary>
        /// <param name="iParentTrackInfoID"></param>
        /// <param name="iChildUserID"></param>
        /// <param name="strTrackCategoryID"></param>
        /// <returns>Number of entries that where updated</returns>
        public static int SetDirty(int iParentTrackInfoID, int iChildUserID, string strTrackCategoryID)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            // Each call uses a new DAO, and the count is returned as is.
            return dao.SetDirty(iParentTrackInfoID, iChildUserID, strTrackCategoryID);
        }

        /// <summary>
        /// This overload takes a list of users and a time window, passes them to the DAO unchanged
        /// and returns no count.
        /// </summary>
        public static void SetDirty(List<int> lstUsers, DateTime dtFrom, DateTime dtTo)
        {
            VirtualTrackStatusWriterDAO dao = new VirtualTrackStatusWriterDAO();
            dao.SetDirty(lstUsers, dtFrom, dtTo);
        }
    }
}
