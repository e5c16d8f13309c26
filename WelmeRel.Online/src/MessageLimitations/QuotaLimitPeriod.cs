/*
 * Quota limit period, either daily (0) or monthly (1).
 */
namespace WelmeRel.Online.MessageLimitations
{
    public enum QuotaLimitPeriod
    {
        Daily = 0,
        Monthly = 1
    }
}
