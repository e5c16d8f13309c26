/*
 * Event publisher identified by a user's ID, with the event-name constants for track processing,
 * track end and dirty tracks, and an argument type carrying the user and time range for the dirty
 * event.
 */
using System;
using Privitix.Geo;
using Privitix.ObjectEvent;

namespace WelmeRel.Tracks
{
    public class UserTrackEventPublisher : IPublisher
    {
        int m_UserID;

        public UserTrackEventPublisher(int iUserID)
        {
            m_UserID = iUserID;
        }

        #region IPublisher Members

        public int ID { get { return m_UserID; } }

        #endregion

        public static readonly string TRACK_PROCESSED = "TrackProcessed";
        public static readonly string TRACK_END = "TrackEnd";
        /// <summary>
        /// The field name and the string value differ; subscribers match on the value TrackDirty.
        /// </summary>
        public static readonly string USER_TRACK_DIRTY = "TrackDirty";

        /// <summary>
        /// Read-only after construction because the setters are private.
        /// </summary>
        public class UserTrackDirtyArgument {
          public UserTrackDirtyArgument(int iUserID, DateTime from, DateTime to) {
            this.UserID = iUserID;
            this.From = from;
            this.To = to;
          }

          public int UserID { get; private set; }
          public DateTime From { get; private set; }
          public DateTime To { get; private set; }
        }

        public override string ToString()
        {
            return string.Format("{0} UserID: {1}", this.GetType(), m_UserID);
        }
    }
}
