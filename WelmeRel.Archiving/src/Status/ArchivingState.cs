namespace WelmeRel.Archiving.Status
{
    /// <summary>
    /// State of an archiving run; stored by name in archiving_status.state.
    /// </summary>
    public enum ArchivingState
    {
        RUNNING,
        FINISHED,
        FAILED
    }
}
