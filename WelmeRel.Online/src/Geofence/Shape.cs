using Privitix.Geo;
namespace WelmeRel.Online.Geofence
{
    public abstract class Shape
    {
        /// <summary>
        /// Check if positon falls inside of shape
        /// </summary>
        public abstract bool IsInisde(Position pos);

        /// <summary>
        /// A quick rejection box; implementations here may return null when they have no vertices.
        /// </summary>
        public abstract BoundingBox BoundingBox { get; }
    }
}
