using Privitix.Directory;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Export;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;

namespace WelmeRel.Online.Archiving.Tracks
{
    /// <summary>
    /// Makes the archive of a track.
    /// </summary>
    public class TrackProvider
    {
        /// <summary>
        /// The archive of the track with its owner's username. Its points are read as stored
        /// (the track info and gate message readers, not the post-processed ones) and all of
        /// them are archived: the rule does not narrow them.
        /// </summary>
        public IArchive LoadTrackData(TrackInfoBag bag, ArchivingRule rule)
        {
            User owner = new User();
            owner.LoadByID(bag.OwnerId);
            return new TrackInfoArchive(bag, owner.Username, new TrackInfoReader(), new GateMessageReader());
        }
    }
}
