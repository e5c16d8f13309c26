using WelmeRel.Archiving.Writers;

namespace WelmeRel.Archiving.Storages
{
    /// <summary>
    /// Where a rule's archives go (a folder) and the format they are written in.
    /// </summary>
    public class ArchivingTarget
    {
        public ArchivingTarget(string strPath, ArchiveFormat format)
        {
            Path = strPath;
            Format = format;
        }

        public string Path { get; private set; }

        public ArchiveFormat Format { get; private set; }
    }
}
