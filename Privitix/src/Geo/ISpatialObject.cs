namespace Privitix.Geo
{
    /// <summary>
    /// Used to index objects using a grid system
    /// </summary>
    public interface ISpatialObject
    {
        /// <summary>
        /// Key of the object in the grid index.
        /// </summary>
        long ID
        {
            get;
        }

        BoundingBox BoundingBox
        {
            get;
        }

        /// <summary>
        /// The tolerance is in meters and widens the inside test.
        /// </summary>
        bool IsInside(Position pos, double dblToleranceMeter);

        /// <summary>
        /// Called when the object leaves the index.
        /// </summary>
        void Release();
    }
}
