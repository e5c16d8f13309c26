/*
 * Writes post-processing modifications of track points for one track to the data-access object
 * that matches the track's storage version. The constructor looks up the version once, creates the
 * V6, V5 or old-format writer DAO and installs it as the list's underlying DAO object. Add then
 * reads it back through m_DAO and forwards each modification with the stored track id.
 */
using System;
using Privitix.Geo;
using Privitix.DAO;
using WelmeRel.Online.Track.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.PostProcessing.v5.DAO;
using WelmeRel.Online.PostProcessing.v6.DAO;

namespace WelmeRel.Online.PostProcessing
{
    public class TrackDataModWriter : Privitix.DAO.BOList
    {
        #region Constructors

        public TrackDataModWriter( int iTrackInfoID )
		{
            m_iTrackInfoID = iTrackInfoID;
            // The DAO from m_CreateDAO must also derive from DAOBase, otherwise this cast throws
            // InvalidCastException; an unknown version throws InvalidOperationException here too,
            // so no writer is built.
            this.SetDaoObject( (DAOBase)m_CreateDAO( iTrackInfoID ) );
        }

        #endregion
        #region Public methods

        /// <summary>
        /// The track id always comes from the constructor, so one instance only writes
        /// modifications for a single track.
        /// </summary>
        public virtual void Add( TPModification tpMod, int iPostProcessorID )
        {
            m_DAO.Add( tpMod, m_iTrackInfoID, iPostProcessorID );
        }

        #endregion

        #region overridden methods

        /// <summary>
        /// Get a list of the items
        /// </summary>
        protected override Type GetItemType()
        {
            return typeof( TrackDataModWriter );
        }
        #endregion

        #region Data

        private int m_iTrackInfoID;

        #endregion


        #region private or protected methods and properties

        private ITrackDataModWriterDAOSQL m_DAO 
        {
            get
            {
                return (ITrackDataModWriterDAOSQL) DaoBaseObject;
            }
        }


        private ITrackDataModWriterDAOSQL m_CreateDAO( int iTrackInfoID )
        {
            // The version is read only at construction, so the writer stays bound to the storage
            // chosen then.
            TrackVersion version = WelmeRel.Tracks.v5.TrackStorageInfo.GetTrackVersion( iTrackInfoID );
            if ( version == TrackVersion.V6 )
                return PostProcessingDAOFactoryV6.GetDAOFactory().GetTrackDataModWriterDAO();
            if ( version == TrackVersion.V5 )
                return PostProcessingDAOFactory.GetDAOFactory().GetTrackDataModWriterDAO();
            else if (version == TrackVersion.Old)
                return GateDAOFactory.GetDAOFactory().GetTrackDataModWriterDAO();
            else throw new InvalidOperationException( "Unknown track version: " + version );
        }
        #endregion
    }
}
