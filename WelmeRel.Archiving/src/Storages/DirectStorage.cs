namespace WelmeRel.Archiving.Storages
{
    /// <summary>
    /// Storage over files handed in directly (a folder given for one import) rather than the
    /// target of a rule. Importers keep no last-import state for it, so the same files are read
    /// on every run.
    /// </summary>
    public class DirectStorage : Storage
    {
        public DirectStorage(string strRootPath)
            : base(strRootPath)
        {
        }
    }
}
