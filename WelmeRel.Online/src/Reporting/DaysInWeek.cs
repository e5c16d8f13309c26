/*
 * Day-of-week flags that start at Monday = 2, so no member has the value 1. Weekdays, Weekend and
 * All are unions: Weekdays is 62, Weekend is 64 | 128 = 192, and All is 254.
 */
using System;
using System.Xml.Serialization;

namespace WelmeRel.Online.Reporting
{
    [Flags]
    public enum DaysInWeek
    {
        [XmlEnum]
        Monday = 2,
        [XmlEnum]
        Tuesday = 4,
        [XmlEnum]
        Wednesday = 8,
        [XmlEnum]
        Thursday = 16,
        [XmlEnum]
        Friday = 32,
        [XmlEnum]
        Saturday = 64,
        [XmlEnum]
        Sunday = 128,
        Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
        Weekend = Saturday | Sunday,
        All = Weekdays | Weekend
    }
}
