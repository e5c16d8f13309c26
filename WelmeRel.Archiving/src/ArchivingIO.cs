using System.IO;

namespace WelmeRel.Archiving
{
    /// <summary>
    /// Names of archive files. Exported files carry their UTC export time as
    /// "&lt;prefix&gt; yyyy-MM-dd HHmmss", so comparing names as strings compares times.
    /// </summary>
    public static class ArchivingIO
    {
        public const string TIMESTAMP_FORMAT = "yyyy-MM-dd HHmmss";

        /// <summary>
        /// The file name without folder and extension.
        /// </summary>
        public static string GetForename(string strPath)
        {
            return Path.GetFileNameWithoutExtension(strPath);
        }
    }
}
