/*
 * Wraps a location as a spatial object whose ID and bounding box are fixed when it is built, while
 * the full location object is held lazily. The constructor keeps the given location, Release drops
 * it, and the next GetLocation call reloads it by ID through a LocationReader. If the reader
 * returns null, GetLocation throws NotFoundException. Both the reload and the release use
 * double-checked locking on one shared lock object. IsInside goes through GetLocation, so it may
 * trigger a reload.
 */
namespace WelmeRel.PointsOfInterest
{
    using System;

    using Privitix;
    using Privitix.Threading;
    using Privitix.Geo;

    public class LocationCacheBag : ISpatialObject
    {
        #region Variables

        private Location m_location = null;
        private Object oLock = new Object();

        #endregion

        #region Constructor

        public LocationCacheBag(Location location)
        {
            ID = location.ID;
            // The box is built once from the position, so it stays usable after Release has
            // dropped the location.
            BoundingBox = new BoundingBox(location.Position, DateTime.MinValue);
            m_location = location;
        }   

        #endregion

        #region ISpatialObject Members

        public long ID { get; private set; }
        public BoundingBox BoundingBox { get; private set; }

        /// <summary>
        /// Get location object
        /// </summary>
        /// <remarks>We use a lazy strategy to get the full POI with all its properties.</remarks>
        /// <returns>The location</returns>
        public Location GetLocation()
        {
            if (m_location == null)
            {
                using (var lockobject = TimedLock.Lock(oLock))
                {
                    // The second check stops threads that waited on the lock from each reading the
                    // location again.
                    if (m_location == null)
                    {
                        m_location = new LocationReader().GetByID(ID);

                        if (m_location == null)
                            throw new Privitix.DAO.NotFoundException(String.Format("POI ID: {0} was not found", ID));
                    }
                }
            }

            return m_location;
        }

        public bool IsInside(Position pos, double dblDistance)
        {
            // A point exactly at the distance counts as inside, because the comparison uses <=.
            return pos.Distance(GetLocation().Position) <= dblDistance;
        }

        public void Release()
        {
            if (m_location != null)
            {
                using (var lockobject = TimedLock.Lock(oLock))
                {
                    if (m_location != null)
                    {
                        m_location = null;
                    }
                }
            }
        }

        #endregion

        public override int GetHashCode()
        {
            // The hash uses only the ID, so it stays the same across Release and reload.
            return ID.GetHashCode();
        }
    }
}
