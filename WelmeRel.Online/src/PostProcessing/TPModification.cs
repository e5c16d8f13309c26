/*
 * Pairs an original TrackPoint with a modified one and the status of the change. The modified
 * point is copied into a ModifiedTrackPoint that holds the status.
 */
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing
{
   public class TPModification
    {
        private readonly TrackPoint m_tpOriginal = null;
        private readonly ModifiedTrackPoint m_tpModified = null;

        public TPModification(TrackPoint tpOriginal, TrackPoint tpModified, TPModificationStatus status)
        {
            m_tpOriginal = tpOriginal;
            m_tpModified = new ModifiedTrackPoint(tpModified, status);
        }

        public TrackPoint OriginalTP
        {
            get
            {
                return m_tpOriginal;
            }
        }

        public TrackPoint ModifiedTP
        {
            get
            {
                // Returns the copy made in the constructor, not the object that was passed in.
                return m_tpModified;
            }
        }

        public TPModificationStatus Status
        {
            get
            {
                // The status is read from the copy, so it always matches the status carried by
                // ModifiedTP.
                return m_tpModified.Status;
            }
        }
    }
}
