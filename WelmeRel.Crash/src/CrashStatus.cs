namespace WelmeRel.Crash
{
    /// <summary>
    /// Whether all packets of a crash record came.
    /// </summary>
    public enum CrashStatus
    {
        Incomplete = 0,
        Complete = 1,
    }
}
