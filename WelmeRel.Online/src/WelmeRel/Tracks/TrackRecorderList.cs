/*
 * Holds the TrackRecorder items loaded for one user through a data-access object and fans each new
 * track point and each save out to every recorder in the list. The constructor installs the
 * data-access object that the typed accessor and both load methods rely on.
 */
using System;
using Privitix.DAO;
using WelmeRel.Tracks.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.ObjectEvent;

namespace WelmeRel.Tracks
{
    public class TrackRecorderList : BOList
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Hides the base accessor with a cast of DaoBaseObject; it works only after the
        /// constructor's SetDaoObject has run.
        /// </summary>
        protected virtual new TrackRecorderListDAOSQL m_DAO { get { return (TrackRecorderListDAOSQL)this.DaoBaseObject; } }

        public TrackRecorderList()
        {
            this.SetDaoObject(TrackDAOFactory.GetDAOFactory().GetTrackRecorderListDAO());
        }
        public virtual void LoadByRecordingAndOwner(User user)
        {
            // A null user throws NullReferenceException here.
            m_DAO.LoadByRecordingAndOwnerID(user.ID);
        }

        public virtual void LoadByRecordingAndOwner(int iUserID)
        {
            m_DAO.LoadByRecordingAndOwnerID(iUserID);
        }

        public virtual bool AddTrackPoint(TrackPoint trackPoint)
        {
            bool result = false;
            foreach (TrackRecorder trackRecorder in this)
            {
                // The non-short-circuit | makes every recorder receive the point; the result is
                // true if any recorder accepted it and false for an empty list.
                result = result | trackRecorder.AddTrackPoint(trackPoint);
            }
            return result;
        }

        protected override Type GetItemType()
        {
            return typeof(TrackRecorder);
        }

        /// <summary>
        /// Saves by calling each recorder's own Update rather than the base list's Update.
        /// </summary>
        public override void Update()
        {
            foreach (TrackRecorder trackRecorder in this)
            {
                trackRecorder.Update();
            }
        }
    }
}
