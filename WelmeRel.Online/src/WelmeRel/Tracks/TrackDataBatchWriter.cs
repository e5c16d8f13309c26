/*
 * Collects track points for one track info and hands each of them to the V6 data access object
 * created in the constructor.
 */
using System;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Tracks.v6.DAO;

namespace WelmeRel.Tracks
{
    public class TrackDataBatchWriter : BOList
    {
        public TrackDataBatchWriter(int iTrackInfoID)
        {
            SetDaoObject(new TrackDataBatchWriterDAOV6(iTrackInfoID));
        }

        public virtual void Add(TrackPoint tp)
        {
            m_DAO.Add(tp);
        }

        TrackDataBatchWriterDAOV6 m_DAO
        {
            get { return (TrackDataBatchWriterDAOV6)DaoBaseObject; }
        }

        protected override Type GetItemType()
        {
            // Item type lookup is not supported and throws.
            throw new NotSupportedException();
        }
    }
}
