using System;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Writers;

namespace WelmeRel.Online.Archiving.Tracks
{
    /// <summary>
    /// Writers and progress sections of the track export that runs at track data cleanup. Tracks
    /// are only exported there (nothing imports them), so this is no ArchivingFactory.
    /// </summary>
    public class TrackArchivingFactory
    {
        /// <summary>
        /// The writer of the format.
        /// </summary>
        public IArchiveWriter CreateWriter(ArchiveFormat format)
        {
            switch (format)
            {
                case ArchiveFormat.Csv:
                    return new TrackCsvArchiveWriter();
                case ArchiveFormat.Kml:
                    return new TrackKmlArchiveWriter();
                default:
                    throw new ArgumentException("No track writer for the format " + format, "format");
            }
        }

        /// <summary>
        /// The progress sections of a track export into the storage: preparing the storage and
        /// finishing the export (the tracks themselves are exported one at a time, as the cleanup
        /// goes). Every storage takes the same two.
        /// </summary>
        public int GetSectionCount(IStorage storage)
        {
            return 2;
        }
    }
}
