using System;

namespace WelmeRel.Online.PostProcessing
{
    /// <summary>
    /// Status given to each recorded position during cleanup; Unchanged is zero, so a default value
    /// of this enum means the point was not touched.
    /// </summary>
    enum ModTPStatus
    { 
        Unchanged=0, 
        Modified, 
        Deleted, 
        Freak 
    };
    /// <summary>
    /// ModTrackPoint class
    /// </summary>
	class ModTP : Privitix.Geo.TrackPoint
	{
        /// <summary>
        /// Starts as Unchanged, but both constructors overwrite it with the status passed in.
        /// </summary>
        ModTPStatus m_status = ModTPStatus.Unchanged;

        /// <summary>
        /// Constructor of ModTP class
        /// </summary>
        /// <param name="position">The position of the track point</param>
        /// <param name="velocity">The velocity of the track point</param>
        /// <param name="utc">The time when track point happened (in UTC)</param>
        /// <param name="bValid">Wether of not the trackpoint is valid</param>
        /// <param name="longID">The ID of the trackpoint in the database</param>
        /// <param name="status">The status of the trackpoint</param>
        public ModTP(Privitix.Geo.Position position,
            Privitix.Geo.Velocity velocity,
            System.DateTime utc, 
            bool bValid, 
            long longID,
            ModTPStatus status)
            :base(position, velocity, utc, bValid, longID)
        {
            // Status is set only here, and the property has no setter, so a point's status is
            // fixed once it is built.
            m_status = status;
        }

        /// <summary>
        /// Constructor of ModTP class 
        /// </summary>
        /// <param name="tp">The trackpoint which will be changed to the ModTP</param>
        /// <param name="status">The status of the ModTp (unchanged, modified, deleted and so on)</param>
        public ModTP(Privitix.Geo.TrackPoint tp,ModTPStatus status)
            :this(tp.Position, tp.Velocity, tp.UTC, tp.Valid, tp.ID, status)
        {
        }
        /// <summary>
        /// The status of the Modtp. Unchanged, Modified, Freak or Deleted
        /// </summary>
        public ModTPStatus Status
        {
            get
            {
                return m_status;
            }        
        }
        /// <summary>
        /// Get the string of the ModTP
        /// </summary>
        /// <returns>String of the ModTP</returns>
        public override string ToString()
        {
            // Appends the status name after the base text, so log output shows which cleanup
            // outcome each point got.
            return string.Format("{0} {1}", base.ToString(),this.Status);
        }
    }
}
