/*
 * Builds a static map image URL: key, size, center, zoom and markers are set first, then ToUrl
 * renders them.
 */
namespace Privitix.Web.Map
{
    using Privitix.Geo;

    public interface IStaticMapBuilder
    {
        string Name { get; }

        void SetKey(string strKey);
        void SetSize(int iWidth, int iHeight);
        void SetCenter(Position pos);
        void SetZoom(int iZoom);
        /// <summary>
        /// Returns a zoom that fits the box into the given pixel size, for use with SetZoom.
        /// </summary>
        int GetZoom(BoundingBox bb, int iWidth, int iHeight);
        void AddMarker(Position pos, string strLabel, string strHexColor);
        string ToUrl();
    } 
}
