namespace WelmeRel.Archiving.Writers
{
    /// <summary>
    /// File format of the archives of a rule; stored by name in archiving_rule.target_format.
    /// </summary>
    public enum ArchiveFormat
    {
        Csv,
        Kml
    }
}
