using System;

namespace Privitix.Geo.Index
{
    /// <summary>
    /// Generic IProjection interface, converting points to position and back.
    /// </summary>
    public interface IProjection
    {
        /// <summary>
        /// Convert a position to x/y at precision N
        /// </summary>
        /// <param name="position">Position to convert</param>
        /// <param name="x">X return value</param>
        /// <param name="y">Y return value</param>
        /// <param name="N">precision, usually in powers of 2</param>
        void PositionToPoint(Position position, out int x, out int y, int N);

        /// <summary>
        /// Convert a x/y to a position at precision N
        /// </summary>
        /// <param name="position">Position return value</param>
        /// <param name="x">X to convert</param>
        /// <param name="y">Y to convert</param>
        /// <param name="N">precision, usually in powers of 2</param>
        void PointToPosition(out Position position, int x, int y, int N);
    }
}
