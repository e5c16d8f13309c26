/*
 * The first four members take 0 to 3; DR, DegradedDR and Unknown are set explicitly to 6, 8 and 9.
 */
namespace Privitix.Taip
{
    public enum TaipSource
    {
        GPS2D,
        GPS3D,
        DGPS2D,
        DGPS3D,
        DR = 6,
        DegradedDR = 8,
        Unknown = 9
    }
}
