/*
 * Day bit flags, Sunday 1 to Saturday 64. Weekday 62 is 2+4+8+16+32 (Monday to Friday), Weekend 65
 * is 1+64, All 127.
 */
namespace Privitix.Time
{
    public enum PeriodDayOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        Weekday = 62,
        Weekend = 65,
        All = 127
    }
}
