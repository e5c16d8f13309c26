/*
 * Source of a distance value: GPS distance, accumulated odometer, or odometer deltas.
 */
namespace WelmeRel.Online.Directory
{
    public enum OdometerType
    {
        GpsDistance = 0,
        OdometerAcc = 1,
        DeltaOdometer = 2
    }
}
