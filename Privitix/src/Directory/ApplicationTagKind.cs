/*
 * Kinds of application tag: Normal, SiteAdmin or AllVehicleTracker, numbered 0 to 2.
 */
namespace Privitix.Directory
{
    public enum ApplicationTagKind
    {
        Normal,
        SiteAdmin,
        AllVehicleTracker
    }
}
