using System.IO;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Writers;
using WelmeRel.Tracks;

namespace WelmeRel.Online.Archiving.Tracks
{
    /// <summary>
    /// Writes a track archive as CSV: one row per message with the track and point columns
    /// (WelmeRel.Tracks.TrackCsvExporter, unlocalized).
    /// </summary>
    public class TrackCsvArchiveWriter : IArchiveWriter
    {
        public string FileExtension
        {
            get { return "csv"; }
        }

        public void Write(IArchive archive, Stream stream)
        {
            TrackInfoArchive track = (TrackInfoArchive)archive;
            TrackCsvExporter exporter = new TrackCsvExporter(track.TrackInfoReader, track.MessageReader);
            exporter.Load(new int[] { track.ArchiveID }, null);
            exporter.Export(stream);
        }
    }

    /// <summary>
    /// Writes a track archive as KML: the track as a line (WelmeRel.Tracks.TrackKmlExporter).
    /// </summary>
    public class TrackKmlArchiveWriter : IArchiveWriter
    {
        public string FileExtension
        {
            get { return "kml"; }
        }

        public void Write(IArchive archive, Stream stream)
        {
            TrackInfoArchive track = (TrackInfoArchive)archive;
            TrackKmlExporter exporter = new TrackKmlExporter(track.TrackInfoReader, track.MessageReader);
            exporter.Load(new int[] { track.ArchiveID }, null);
            exporter.Export(stream);
        }
    }
}
