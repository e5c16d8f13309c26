namespace WelmeRel.Archiving.Export
{
    /// <summary>
    /// What an archiving rule exports; stored by name in archiving_rule.kind.
    /// </summary>
    public enum ArchivingRuleKind
    {
        /// <summary>
        /// Tracks, exported when the track data cleanup deletes them.
        /// </summary>
        TrackData
    }
}
