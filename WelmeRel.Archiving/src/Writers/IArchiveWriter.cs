using System.IO;
using WelmeRel.Archiving.Archives;

namespace WelmeRel.Archiving.Writers
{
    /// <summary>
    /// Writes one archive in a file format.
    /// </summary>
    public interface IArchiveWriter
    {
        /// <summary>
        /// Extension of the files written, without the dot.
        /// </summary>
        string FileExtension { get; }

        /// <summary>
        /// Writes the archive to the stream; the stream may be closed afterwards.
        /// </summary>
        void Write(IArchive archive, Stream stream);
    }
}
