namespace WelmeRel.Archiving.Export
{
    /// <summary>
    /// Counts of an export run: items exported, items left out (ignored) and items whose export
    /// failed.
    /// </summary>
    public class ExportCounters
    {
        public int Export;
        public int Ignore;
        public int Error;

        public override string ToString()
        {
            return string.Format("Exported: {0}, ignored: {1}, failed: {2}", Export, Ignore, Error);
        }
    }
}
