/*
 * Keys for the I/O status flags decoded from an MT_SR_IO_STATUS field.
 */
namespace WelmeRel.Sierra
{
    public enum MtpStatus
    {
        Digital1,
        Digital2,
        Digital3,
        Digital4,
        Alarm1,
        Alarm2,
        Alarm3,
        Alarm4,
        BatteryLow,
        Ignition,
    }
}
