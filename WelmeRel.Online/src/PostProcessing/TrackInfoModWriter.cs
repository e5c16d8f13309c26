/*
 * Loads and adds TrackInfoBags for a given post processor through a DAO obtained from the gate DAO
 * factory. The file also defines a read-only triple of bag, post processor ID and dirty count, a
 * track recorder subclass, and a list that reports that subclass as its item type.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing
{
    /// <summary>
    /// Business object for TrackInfoModWriter
    /// </summary>
    public class TrackInfoModWriter : BOList
    {
        /// <summary>
        /// CTor
        /// </summary>
        public TrackInfoModWriter()
        {
            // The m_DAO property casts this object to TrackInfoModWriterDAOSQL, so the factory
            // must return that type or Add and LoadByTrackInfo fail with a cast error.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetTrackInfoModWriterDAO());
        }        

        #region Helper methods
        /// <summary>
        /// Add new
        /// </summary>
        public virtual void Add(TrackInfoBag tiBag, int iPostProcessorID)
        {
            m_DAO.Add(tiBag, iPostProcessorID);
        }

        /// <summary>
        /// Load by trjackinfo id
        /// </summary>
        public virtual TrackInfoBag LoadByTrackInfo(int iTrackInfoID, int iPostProcessorID)
        {
            return m_DAO.LoadByTrackInfo(iTrackInfoID, iPostProcessorID);
        }
        #endregion

        private TrackInfoModWriterDAOSQL m_DAO
        {
            get
            {
                return (TrackInfoModWriterDAOSQL)DaoBaseObject;
            }
        }

        #region Not impelmented methods
        /// <summary>
        /// Gets the type of this BOList's contained items.
        /// </summary>
        protected override Type GetItemType()
        {
            // Any BOList path that asks for the item type fails on this class.
            throw new NotImplementedException("GetItemType() Method not implemented");
        }
        #endregion
    }

    /// <summary>
    /// The values are fixed at construction. A default instance has a null bag and zero for the
    /// post processor ID and the dirty count.
    /// </summary>
    public struct TrackInfoProcessBag
    {
        TrackInfoBag m_tiBag;
        int m_iPostProcessorID;
        int m_iDirtyCount;

        public TrackInfoProcessBag(TrackInfoBag tiBag, int iPostProcessorID, int iDirtyCount)
        {
            m_tiBag = tiBag;
            m_iPostProcessorID = iPostProcessorID;
            m_iDirtyCount = iDirtyCount;
        }

        public TrackInfoBag TrackInfoBag
        {
            get
            {
                return m_tiBag;
            }
        }

        public int PostProcessorID
        {
            get
            {
                return m_iPostProcessorID;
            }
        }

        public int DirtyCount
        {
            get
            {
                return m_iDirtyCount;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", TrackInfoBag, PostProcessorID, DirtyCount);
        }
    }

    [Privitix.Serialization.Serialize("TrackRecorder")]
    public class PostProcTrackRecorder : Tracks.TrackRecorder
    {
        protected override void NewTrackInfo()
        {
            base.NewTrackInfo();
        }
    }

    public class PostProcTrackRecorderList : TrackRecorderList
    {
        /// <summary>
        /// The list creates or accepts PostProcTrackRecorder items, unlike TrackInfoModWriter,
        /// which throws from the same override.
        /// </summary>
        protected override Type GetItemType()
        {
            return typeof(PostProcTrackRecorder);
        }
    }
}
