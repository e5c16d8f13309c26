/*
 * A TrackPoint copy that also carries a TPModificationStatus, built from another point's position,
 * velocity, UTC time, validity flag and ID.
 */
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing
{
    class ModifiedTrackPoint : TrackPoint
    {
        /// <summary>
        /// The status defaults to Unchanged.
        /// </summary>
        public ModifiedTrackPoint(TrackPoint tp)
            : this(tp, TPModificationStatus.Unchanged)
        {
 
        }

        private readonly TPModificationStatus m_status = TPModificationStatus.Unchanged;

        public ModifiedTrackPoint(TrackPoint tp, TPModificationStatus status)
            : base(tp.Position, tp.Velocity, tp.UTC, tp.Valid, tp.ID)
        {
            m_status = status;
        }

        public TPModificationStatus Status
        {
            get
            {
                return m_status;
            }
        }
    }
}
