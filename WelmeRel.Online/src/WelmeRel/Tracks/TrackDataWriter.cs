/*
 * Removes stored track data for a track info, using the data access object that matches how that
 * track is stored.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.Track.DAO;
using WelmeRel.Tracks.v5;

namespace WelmeRel.Tracks
{
    public class TrackDataWriter : BOBase
    {
        [Obsolete("Do not use it. Kept for legacy version of cleanup and archiving.")]
        public static int RemoveTrackDataByPeriod(int iTrackInfoID, int iCount)
        {
            // Clears the whole track info whatever iCount is, and always returns 0.
            GetDAO(iTrackInfoID).CleanTrackInfo(iTrackInfoID);
            return 0;
        }

        public static void CleanupTrackInfo(TrackInfo ti)
        {
            // Ids of zero or less are rejected before any storage lookup.
            if (ti.ID <= 0) throw new ArgumentException("Invalid track id");
            GetDAO(ti.ID).CleanTrackInfo(ti.ID);
        }

        private static Tracks.DAO.TrackDataWriterDAOBase GetDAO(int iTrackInfoID)
        {
            // The storage version is looked up on every call. Old, V5 and V6 each map to their own
            // factory's writer, and any other value throws.
            TrackVersion version = TrackStorageInfo.GetTrackVersion(iTrackInfoID);
            if (version == TrackVersion.Old)
                return Tracks.DAO.TrackDAOFactory.GetDAOFactory().GetTrackDataWriterDAO();
            else if (version == TrackVersion.V5)
                return Tracks.v5.DAO.TrackDAOFactory.GetDAOFactory().GetTrackWriterDAO();
            else if (version == TrackVersion.V6)
                return Tracks.v6.DAO.TrackDAOFactoryV6.GetDAOFactory().GetTrackWriterDAO();
            else
                throw new InvalidOperationException("Unknown track storage version: " + version);
        }
    }
}
