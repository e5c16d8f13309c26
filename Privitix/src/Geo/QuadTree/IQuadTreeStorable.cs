/*
 * Anything stored in a quad tree must expose its bounding box.
 */
namespace Privitix.Geo.QuadTree
{
    public interface IQuadTreeStorable
    {
        BoundingBox BoundingBox
        {
            get;
        }
    }
}
