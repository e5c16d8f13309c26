/*
 * Notifier that, when a rule fires, records that the parent user's current track is linked to a
 * configured child user and track category. Notify, NotifyPending and NotifyHistory all read the
 * parent track, parent user and evaluator from the context. They pass these, with ChildUserID,
 * TrackCategoryID and Kind, to m_SetVirtualTrackStatus. That method keeps a per-instance cache
 * keyed on all six values, so each combination is loaded from storage at most once per notifier. A
 * missing row is created with CleanCount 0. The class is abstract, and subclasses supply the
 * child, category and kind through the protected properties.
 */
using System.Collections.Generic;


using WelmeRel.Online.Notification;
using WelmeRel.Online.VirtualTrack.DAO;
using NLog;

namespace WelmeRel.Online.VirtualTrack
{
	public abstract class VirtualTrackNotifier : Notifier
	{
        private string m_strTrackCategoryID = null;
        /// <summary>
        /// Holds -1 until a subclass sets it; m_Notify passes on whatever value is present.
        /// </summary>
        private int m_iChildUserID = -1;
        private VirtualTrackKind m_Kind = VirtualTrackKind.Auto;
        private Dictionary<string, VirtualTrackStatusWriter> m_dctVirtualTrackStatus = null;
        	
		public VirtualTrackNotifier()
		{
			SetDaoObject(new VirtualTrackNotifierDAO());
		}


        #region Properties

        public override string NotifierTypeName
        {
            get { return "NOTIFIER_TYPE_NAME_TRACK_INTERVAL"; }
        }

        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/Notifiers/VirtualTrackNotifierControl.ascx"; }
        }

        protected virtual string TrackCategoryID
        {
            get { return m_strTrackCategoryID; }
            set { m_strTrackCategoryID = value; }
        }

        protected int ChildUserID
        {
            get { return m_iChildUserID; }
            set { m_iChildUserID = value; }
        }

        protected VirtualTrackKind Kind
        {
            get { return m_Kind; }
            set { m_Kind = value; }
        }

        #endregion

        #region Public Methods

        public override void Notify(NotificationContext context)
        {
            m_Notify(context);
        }

        /// <summary>
        /// Records the status first and then returns whatever mode the base class decides.
        /// </summary>
        public override NotifyMode NotifyPending(NotificationContext context)
        {
            m_Notify(context);
            return base.NotifyPending(context);
        }

        public override void NotifyEnd(NotificationContext context)
        {
            // Does nothing
        }

		public override void NotifyHistory(NotificationContext context)
		{
			m_Notify(context);
		}
        #endregion
        #region Private Methods

        private void m_Notify(NotificationContext context)
        {
            // These dereferences require the evaluator's rule context to carry a gate user whose
            // life track recorder has track info.
            int iParentTrackInfoID = context.Evaluator.RuleContext.GateUser.LifeTrackRecorder.TrackInfo.ID;
            int iParentUserID = context.Evaluator.RuleContext.GateUser.ID;
            int iEventExpressionEvaluatorID = context.Evaluator.ID;

            m_SetVirtualTrackStatus(iParentTrackInfoID, iParentUserID, ChildUserID, TrackCategoryID, iEventExpressionEvaluatorID, Kind);
        }

        private void m_SetVirtualTrackStatus(int iParentTrackInfoID, int iParentUserID, int iChildUserID, string strTrackCategoryID, int iEventExpressionEvaluatorID, VirtualTrackKind kind)
        {
            // Example: parent track 10, parent user 5, child 7, category "_driver", evaluator 3
            // and a kind with numeric value 1 give the key "10_5_7__driver_3_1". Kind is part of
            // the key but is not passed to Load.
            string key = iParentTrackInfoID + "_" + iParentUserID + "_" + iChildUserID + "_" + strTrackCategoryID + "_" + iEventExpressionEvaluatorID + "_" + ((int)kind);

            // The cache is created lazily on first use and lives as long as this notifier
            // instance.
            if (m_dctVirtualTrackStatus == null)
            {
                m_dctVirtualTrackStatus = new Dictionary<string, VirtualTrackStatusWriter>();
            }

            if (!m_dctVirtualTrackStatus.ContainsKey(key))
            {
                VirtualTrackStatusWriter virtualTrackStatus = new VirtualTrackStatusWriter();
                virtualTrackStatus.Load(iParentTrackInfoID, iParentUserID, iChildUserID, strTrackCategoryID, iEventExpressionEvaluatorID);

                // ID 0 after Load means no stored row matched. A new row is then filled from the
                // arguments and saved with CleanCount 0, which the post processor later overwrites
                // with the parent track's DirtyCount.
                if (virtualTrackStatus.ID == 0)
                {
                    virtualTrackStatus.ParentTrackInfoID = iParentTrackInfoID;
                    virtualTrackStatus.ParentUserID = iParentUserID;
                    virtualTrackStatus.ChildUserID = this.ChildUserID;
                    virtualTrackStatus.TrackCategoryID = this.TrackCategoryID;
                    virtualTrackStatus.CleanCount = 0;
                    virtualTrackStatus.Kind = kind;
                    virtualTrackStatus.EventExpressionEvaluatorID = iEventExpressionEvaluatorID;
                    virtualTrackStatus.Update();
                }

                // The writer is cached whether it was loaded or newly created, so repeated
                // notifications for the same key do no further storage work.
                m_dctVirtualTrackStatus[key] = virtualTrackStatus;
            }
        }


        #endregion

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    }
}
