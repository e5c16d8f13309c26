/*
 * Serializable summary of a trip record under the name trackInfo: its ids, owner, name, total
 * distance, idle flag and a bounds object carrying the trip's start and end times.
 */
using System;
using Privitix.Geo;
using Privitix.Serialization;

namespace WelmeRel.Tracks
{
    [Serialize("trackInfo")]
    public struct TripInfoBag
    {
        int m_iID;
        int m_iOwnerID;
        string m_strName;
        double m_dblTotalDistance;
        BoundingBox m_bbBag;
        int m_iTrackInfoID;
        bool m_bIsIdle;

        public TripInfoBag(int iID, int iOwnerID, string strName, int iTrackInfoID, double dblTotalDistance, DateTime dtStart, DateTime dtEnd, bool bIsIdle)
        {
            m_iID = iID;
            m_iOwnerID = iOwnerID;
            m_strName = strName;
            m_iTrackInfoID = iTrackInfoID;
            m_dblTotalDistance = dblTotalDistance;
            // Only the times are supplied; every other BoundingBox argument is zero, and the times
            // are stored nowhere else in the struct.
            m_bbBag = new BoundingBox(0, 0, 0, 0, 0, 0, 0, 0, dtStart, dtEnd);
            m_bIsIdle = bIsIdle;
        }

        /// <summary>
        /// Serialized under the explicit name id.
        /// </summary>
        [Serialize("id")]
        public int ID { get { return m_iID; } }

        [Serialize]
        public int OwnerId { get { return m_iOwnerID; } }

        [Serialize]
        public string Name { get { return m_strName; } }

        [Serialize]
        public int TrackInfoID { get { return m_iTrackInfoID; } }

        /// <summary>
        /// Serialized with one decimal place.
        /// </summary>
        [Serialize(numDecimals = 1)]
        public double TotalDistance { get { return m_dblTotalDistance; } }

        [Serialize("bounds")]
        public BoundingBox BoundingBox { get { return m_bbBag; } }

        [Serialize]
        public bool IsIdle { get { return m_bIsIdle; } }

        public override string ToString()
        {
            // Formats as Name:ID followed by the bounds.
            return string.Format("{0}:{1}, {2}", Name, ID, BoundingBox);
        }
    }
}
