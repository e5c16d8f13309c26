using System;
using WelmeRel.Archiving.Archives;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;

namespace WelmeRel.Online.Archiving.Tracks
{
    /// <summary>
    /// Archive of one track: its track info, its owner's username and the readers its points are
    /// read through when it is written.
    /// </summary>
    public class TrackInfoArchive : IArchive
    {
        private TrackInfoBag m_trackInfo;
        private string m_strUsername;
        private ITrackInfoReader m_trackInfoReader;
        private IGateMessageReader m_messageReader;

        public TrackInfoArchive(TrackInfoBag trackInfo, string strUsername, ITrackInfoReader trackInfoReader, IGateMessageReader messageReader)
        {
            m_trackInfo = trackInfo;
            m_strUsername = strUsername;
            m_trackInfoReader = trackInfoReader;
            m_messageReader = messageReader;
        }

        public TrackInfoBag TrackInfo
        {
            get { return m_trackInfo; }
        }

        public string Username
        {
            get { return m_strUsername; }
        }

        public ITrackInfoReader TrackInfoReader
        {
            get { return m_trackInfoReader; }
        }

        public IGateMessageReader MessageReader
        {
            get { return m_messageReader; }
        }

        #region IArchive Members

        public int ArchiveID
        {
            get { return m_trackInfo.ID; }
        }

        /// <summary>
        /// The number of points: a track only changes by getting more.
        /// </summary>
        public int Revision
        {
            get { return m_trackInfo.TrackPointCount; }
        }

        Type IArchive.GetType()
        {
            return this.GetType();
        }

        #endregion
    }
}
