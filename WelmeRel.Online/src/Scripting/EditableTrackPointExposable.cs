/*
 * Editable track point for scripts. A TrackPoint is replaced rather than changed: each setter
 * builds a new TrackPoint from the changed part plus the current remaining parts. Setters that
 * touch position or velocity null out the matching cached exposable field. WrappedTrackPoint hands
 * the current point to the message router.
 */
using System;
using Privitix.Geo;
using Jint.Native;


namespace WelmeRel.Online.Scripting
{
    public class EditableTrackPointExposable : TrackPointExposable
    {
        public EditableTrackPointExposable(IGlobal global, Privitix.Geo.TrackPoint trackPoint) : base(global, trackPoint) { }

        internal Privitix.Geo.TrackPoint WrappedTrackPoint
        {
            get { return m_trackPoint; }
        }

        /// <summary>
        /// Set values based on specified track point
        /// </summary>
        [EditorDescription("Set values based on specified track point")]
        public void set(TrackPointExposable trackPoint)
        {
            // Copies position, velocity, timestamp and validity from the given track point into a
            // new TrackPoint.
            m_trackPoint = new TrackPoint(new Position(trackPoint.position.longitude, trackPoint.position.latitude, trackPoint.position.altitude),
                new Velocity(trackPoint.velocity.groundSpeed, trackPoint.velocity.heading), (DateTime)trackPoint.utcTimestamp.Value, trackPoint.valid);            
            // Both cached wrappers are cleared because position and velocity both changed.
            m_positionExposable = null;
            m_velocityExposable = null;
        }

        /// <summary>
        /// Set position
        /// </summary>
        [EditorDescription("Set position")]
        public void setPostion(double longitude, double latitude, double altitude)
        {
            m_trackPoint = new TrackPoint(new Position(longitude, latitude, altitude), m_trackPoint.Velocity, m_trackPoint.UTC, m_trackPoint.Valid);            
            // Only the position wrapper is cleared; the current velocity is carried over
            // unchanged.
            m_positionExposable = null;
        }

        /// <summary>
        /// Set velocity
        /// </summary>
        [EditorDescription("Set velocity")]
        public void setVelocity(double groundSpeed, double heading)
        {
            m_trackPoint = new TrackPoint(m_trackPoint.Position, new Velocity(groundSpeed, heading), m_trackPoint.UTC, m_trackPoint.Valid);            
            m_velocityExposable = null;
        }

        /// <summary>
        /// Set timestamp
        /// </summary>
        [EditorDescription("Set timestamp")]
        public void setUtcTimestamp(JsDate utcTimestamp)
        {
            // Timestamp and validity have no cached wrapper, so nothing is cleared here or in
            // setValid.
            m_trackPoint = new TrackPoint(m_trackPoint.Position, m_trackPoint.Velocity, (DateTime)utcTimestamp.Value, m_trackPoint.Valid);
        }
        
        /// <summary>
        /// Set valid
        /// </summary>
        [EditorDescription("Set valid")]
        public void setValid(bool bValid)
        {
            m_trackPoint = new TrackPoint(m_trackPoint.Position, m_trackPoint.Velocity, m_trackPoint.UTC, bValid);
        }
    }
}
