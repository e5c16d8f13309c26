/*
 * Collects the records of one message for a device or user, stores its track point through the
 * owner's TrackRecorder, then persists the records through a DAO matched to the track's storage
 * version. The constructors pick a DAO for the version reported for track 0 and take the recorder
 * from the owner. Callers add records and set flags, then call Update, which checks for a time
 * gap, saves the track point once, marks changed records and only then runs the base save.
 * ReuseWriter clears this state so a device writer can handle the next point.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Message.v5.DAO;
using WelmeRel.Tracks;
using WelmeRel.Tracks.v5;
using WelmeRel.Online.Track.DAO;
using WelmeRel.Online.Message.v6.DAO;
using GateMessageWriterDAOSQL = WelmeRel.Online.Message.DAO.GateMessageWriterDAOSQL;
using NLog;

namespace WelmeRel.Online.Message
{
	public class GateMessageWriter : BOBase
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is the point used for saving and for ToGateMessage; UseFilteredTrackPoint swaps it
        /// between the filtered and original points.
        /// </summary>
        private TrackPoint m_tpUse = null;
        private Device m_device = null;
        /// <summary>
        /// Time of the last seen point, which Update uses to measure the gap to the new one.
        /// </summary>
        private DateTime m_dtLast = DateTime.MinValue;
        private TrackPoint m_tpFiltered = null;
        private TrackPoint m_tpOriginal = null;
		private bool m_bUseFiltered = false;
		private bool m_bIgnoreGateMessage = false;
		private bool m_bIsHistorical = false;
		private bool m_bSaveFlag = false;
		private bool m_bSaveIfTrackPointSaved = false;
		/// <summary>
		/// Update caches this when it saves the track point; otherwise it stays 0 and is passed on
		/// to ToGateMessage.
		/// </summary>
		private int m_iTrackInfoID = 0;

		public GateMessageWriter(Device device, TrackPoint trackPoint)
		{
			if (device == null)
				throw new ArgumentNullException("Programming error: Device may not be null");
            m_device = device;
			m_tpUse = trackPoint;
			// A missing point, or one without a position, is replaced by a placeholder at (0,0)
			// stamped with the current UTC time and built with the same false last argument that
			// makeTrackPointInvalid uses.
			if (m_tpUse == null || m_tpUse.Position == null)
			{
				m_tpUse = new TrackPoint(new Position(0,0), (Velocity)null, DateTime.UtcNow, false);
			}
			
			// The DAO must be set before the recorder and the IDs, because those properties are
			// stored on the DAO.
			SetDaoObject((DAOBase)m_CreateDAO());
			SetTrackRecorder(m_device.DeviceOwner.LifeTrackRecorder);
			DAO.UserID = device.DeviceOwnerID;
			DAO.DeviceID = device.ID;
			m_dtLast = m_device.TrackPoint.UTC;
		}

        public GateMessageWriter(GateUser user, TrackPoint trackPoint)
		{
            m_device = null;
			m_tpUse = trackPoint;
			if (m_tpUse == null || m_tpUse.Position == null)
			{
				// As in the device constructor, this placeholder uses UTC.
				m_tpUse = new TrackPoint(new Position(0,0), (Velocity)null, DateTime.UtcNow, false);
			}
			
			SetDaoObject((DAOBase)m_CreateDAO());
			SetTrackRecorder(user.LifeTrackRecorder);
			DAO.UserID = user.ID;
			DAO.DeviceID = 0;
			m_dtLast = user.UtcTimeStamp;
		}

		public GateMessageWriter(Device device) : this(device, null)
		{
		}

        /// <summary>
		/// After calling UpdateTrackPoint the writer must be updated with the track point.
		/// The track point source is the user or device of this writer.
		/// </summary>
        /// <param name="tp"></param>
		public void ReuseWriter(TrackPoint tp)
		{
			if(tp == null)
				throw new ArgumentNullException("GateMessageWriter cannot be reused with a null TrackPoint");
			if(m_device == null)
				throw new InvalidOperationException("Must be created with Device to be able to use NewObject()");
			// Only unsaved points are accepted, since TrackPointId is reset to 0 below and Update
			// then stores tp as a new track point.
			if(tp.ID > 0)
				throw new InvalidOperationException("Trackpoint has been already saved.");
			// Clears the flags, the filtered and original points, the current records and the DAO
			// state left by the previous point before tp is installed.
			m_Reset();
			m_tpUse = tp;
			SetTrackRecorder(m_device.DeviceOwner.LifeTrackRecorder);
			this.DAO.TrackPointId = 0;
			this.DAO.UserID = m_device.DeviceOwnerID;
			this.DAO.DeviceID = m_device.ID;
		}
		
		private void m_Reset()
		{
			m_tpFiltered = null;
			m_tpOriginal = null;
			m_bUseFiltered = false;
			m_bIgnoreGateMessage = false;
			m_bIsHistorical = false;
			m_bSaveFlag = false;
			m_bSaveIfTrackPointSaved = false;
			m_iTrackInfoID = 0;
            _currentRecords = null;
			DaoBaseObject.Reset();
		}

		public TrackPoint TrackPoint
		{
			get
			{
				return m_tpUse;
			}
		}

		public void SetFilteredTrackPoint(TrackPoint tp)
		{
			m_tpFiltered = tp;
			this.UseFilteredTrackPoint = true;
		}
		/// <summary>
		/// Replaces only the point in use; an original point that was already captured does not
		/// change.
		/// </summary>
		public void SetOriginalTrackPoint(TrackPoint tp)
		{
			m_tpUse = tp;
		}
		public bool UseFilteredTrackPoint
		{
			get
			{
				return m_bUseFiltered;
			}
			set
			{
				m_bUseFiltered = value;
				// The first assignment captures the point in use as the original, so later
				// switches can restore it.
				if (m_tpOriginal == null)
				{
					m_tpOriginal = m_tpUse;
				}
				// Setting true without a filtered point leaves the point in use unchanged; setting
				// false always restores the captured original.
				if (m_bUseFiltered && m_tpFiltered != null)
				{
					m_tpUse = m_tpFiltered;
				}
				else if (!m_bUseFiltered)
				{
					m_tpUse = m_tpOriginal;
				}
			}
		}

		public bool IgnoreGateMessage
		{
			get
			{
				return m_bIgnoreGateMessage;
			}

			set
			{
				m_bIgnoreGateMessage = value;
			}
		}

		public bool IsHistorical
		{
			get
			{
				return m_bIsHistorical;
			}
		}

		internal void SetHistorical()
		{
			m_bIsHistorical = true;
		}
		/// <summary>
		/// Rebuilds each held point with the same position, velocity and time but a false last
		/// argument, replacing the instances rather than changing them.
		/// </summary>
		internal void SetTrackPointInvalid()
		{
			if(m_tpUse != null)
				m_tpUse = makeTrackPointInvalid(m_tpUse);
			if(m_tpFiltered != null)
				m_tpFiltered = makeTrackPointInvalid(m_tpFiltered);
			if(m_tpOriginal != null)
				m_tpOriginal = makeTrackPointInvalid(m_tpOriginal);
		}
		private static TrackPoint makeTrackPointInvalid(TrackPoint tp)
		{
			return new TrackPoint(tp.Position, tp.Velocity, tp.UTC, false);
		}

		[Obsolete("The new track storage does not have gate message id.")]
		public virtual long LongID
		{
			get
			{
				return 0;
			}
		}

		public TrackRecorder TrackRecorder
		{
			get
			{
				return DAO.TrackRecorder;
			}
		}
		public void SetTrackRecorder(TrackRecorder trackRec)
		{
			DAO.TrackRecorder = trackRec;
		}
		public int UserID
		{
			get
			{
				return DAO.UserID;
			}
			set
			{
				DAO.UserID = value;
			}
		}

		public int DeviceID
		{
			get
			{
				return DAO.DeviceID;
			}
		}

		public bool SaveFlag
		{
			get
			{
				return m_bSaveFlag;
			}
			set
			{
				m_bSaveFlag = value;
			}
		}

		public bool SaveIfTrackPointSaved
		{
			get
			{
				return m_bSaveIfTrackPointSaved;
			}
			set
			{
				m_bSaveIfTrackPointSaved = value;
			}
		}

		/// <summary>
		/// Returns a new list on each call, so adding to it does not change the DAO. The records
		/// are the same objects the DAO holds, which is how Update can set their SaveFlag.
		/// </summary>
		public List<GateMessageRecord> Records
		{
			get
			{
				return new List<GateMessageRecord>(DAO.GateMessageRecords);
			}
		}

		/// <summary>
		/// Searches only the default namespace and compares names case-insensitively with the
		/// invariant culture; returns the first match or null.
		/// </summary>
		public GateMessageRecord GetRecord(string strName)
		{
			MessageNamespace defaultNamespace = MessageNamespace.GetDefaultNamespace();
			GateMessageRecord retGMRecord = null;
			foreach(GateMessageRecord record in this.Records)
			{
				if(record.Field.NamespaceId == defaultNamespace.ID &&
					string.Compare(record.Field.Name, strName, StringComparison.InvariantCultureIgnoreCase ) == 0)
				{
					retGMRecord = record;
					break;
				}
			}
			return retGMRecord;
		}

		public GateMessageRecord GetRecord(int iMessageFieldID)
		{
			return Records.Find(delegate(GateMessageRecord record) { return record.Field.ID == iMessageFieldID; });
		}

		public void AddRecord(GateMessageRecord rec)
		{
			DAO.AddRecord(rec);
		}

		internal void AddOrReplaceRecord(GateMessageRecord rec)
		{
			DAO.AddOrReplaceRecord(rec);
		}

	    private CurrentMessageRecords _currentRecords = null;

        internal void SetCurrentMessageRecords(CurrentMessageRecords currentRecords)
        {
            _currentRecords = currentRecords;
        }

		public override void Update()
		{
            // Set when the time since the last point is unusually long; it forces eligible records
            // below to be saved.
            bool bDistanceTooFar = false;

            TrackInfo trackInfo = this.TrackRecorder.TrackInfo;

            if (this.TrackPoint.UTC > m_dtLast)
            {
                // The gap check needs at least two points in the track to compute an average
                // interval; m_dtLast still advances for any later point.
                if (trackInfo.DirtyCount > 1)
                {
                    TimeSpan tsPassed = this.TrackPoint.UTC - m_dtLast;
                    if (tsPassed.TotalSeconds > 300) // 5 minutes
                    {
                        TimeSpan tsTotalInterval = trackInfo.BoundingBox.MaxTime - trackInfo.BoundingBox.MinTime;
                        // Example: a bounding box spanning 600 s with DirtyCount 11 gives 60 s per
                        // point, and a 400 s gap exceeds both 300 s and 3 × 60 s, so the flag is
                        // set. The 10 s floor keeps the threshold at 30 s or more.
                        double dblTotalSeconds = tsTotalInterval.TotalSeconds / (trackInfo.DirtyCount - 1); // Average
                        if (dblTotalSeconds < 10)
                            dblTotalSeconds = 10;
                        if (tsPassed.TotalSeconds > (dblTotalSeconds * 3)) // Too much time passed compared to the average interval
                        {
                            bDistanceTooFar = true;
                        }
                    }
                }
                m_dtLast = this.TrackPoint.UTC;
            }

			bool bSaveFlag = this.SaveFlag;
			// True only when this call stored the track point. A save is attempted only while
			// TrackPointId is 0, and SaveFlag is passed as the force argument.
			bool bSaveIfCommonRecExist = this.DAO.TrackPointId == 0 ? m_SaveTrackPoint(this.SaveFlag) : false;
			if (bSaveIfCommonRecExist)
			{
				m_iTrackInfoID = this.TrackRecorder.TrackInfo.ID; // Cache it for scripting.
			}
			// Without an explicit SaveFlag, the message is saved only if the track point was
			// stored in this call and SaveIfTrackPointSaved is set.
			if (!bSaveFlag)
			{
				bSaveFlag = bSaveIfCommonRecExist && this.m_bSaveIfTrackPointSaved;
			}

            #region SaveIfChangedRecord
            // Runs only for a point stored in this call, and only when records were supplied
            // through SetCurrentMessageRecords. An unflagged, non-piggybacking default-namespace
            // record from the message is saved in three cases: there is no current value for its
            // field, that value was sent before the track's minimum timestamp, or a gap was
            // detected.
            if (bSaveIfCommonRecExist && this._currentRecords != null)
            {
                int iDefaultNamespaceID = MessageNamespace.GetDefaultNamespace().ID;
                foreach (GateMessageRecord gateMessageRecord in this.Records)
                {
                    if (gateMessageRecord.SaveFlag == false && 
                        gateMessageRecord.Field.NamespaceId == iDefaultNamespaceID &&
                        gateMessageRecord.Piggybacking == false)
                    {
                        CurrentMessageRecordInfo currentRecordInfo = this._currentRecords.FindRecordInfo(gateMessageRecord.Field.ID);
                        if (gateMessageRecord.FromMessage == true && (
                            (currentRecordInfo == null || currentRecordInfo.LastSentTime < this.TrackRecorder.TrackInfo.MinTimeStamp) || bDistanceTooFar))
                        {
                            gateMessageRecord.SaveFlag = true;
                            bSaveFlag = true;
                        }
                    }
                }
            }

            #endregion
            // Records are written only when the track point has an ID; a refused point is logged
            // and nothing is saved.
            if (bSaveFlag)
            {
                if (this.DAO.TrackPointId > 0)
                {
                    this.SaveFlag = true;
                    base.Update();
                }
                else
                {
                    m_nlog.Info("The track recorder ignored the TP. {0}, {1}", m_device != null ? "Device: " + m_device : "User:" + this.DAO.UserID, TrackPoint);
                }
            }
		}

		/// <summary>
		/// This is needed for other plugins airalert that needs to access the track info
		/// </summary>
		internal void EnsureTrackpoint()
		{
			// Forces the track point to be stored so TrackInfo is usable before Update. Update
			// then skips its own point save and the record promotion, because both depend on
			// storing the point in that same call.
			m_SaveTrackPoint(true);
		}
		private bool m_SaveTrackPoint(bool bForce)
		{
			bool bDidSaveFlag = false;
			if (this.DAO.TrackPointId == 0 && this.TrackRecorder != null)
			{
				bool bCurrent = this.UseFilteredTrackPoint;
				// The recorder always receives the original point, not the filtered one, and the
				// finally block restores the filtering choice even if AddTrackPoint throws.
				this.UseFilteredTrackPoint = false;
				try
				{
					if(this.TrackRecorder.AddTrackPoint(this.TrackPoint, bForce))
					{
						this.TrackRecorder.Update();
						// The stored point's data ID becomes TrackPointId, which the records are
						// written against; the DAO switch needs this ID set first.
						this.DAO.TrackPointId = this.TrackRecorder.LastAddedTrackDataID;
						bDidSaveFlag = true;
						m_SwitchDAOIfNeeded();
					}
				}
				finally
				{
					this.UseFilteredTrackPoint = bCurrent;
				}
			}
			return bDidSaveFlag;
		}

		/// <summary>
		/// The calling code must first save the trackpoint.
		/// </summary>
		private void m_SwitchDAOIfNeeded()
		{
			if (DAO == null)
				throw new InvalidOperationException("DAO is not set.");
			if (DAO.TrackPointId <= 0)
				throw new InvalidOperationException("TP is not saved.");
			if (((DAOBase)DAO).IsBaseNew == false)
				throw new InvalidOperationException("Impossible to switch DAO since it is already saved.");

			// The DAO was chosen from the version for track 0, and the actual track's version is
			// known only now. On a mismatch, a new DAO receives the IDs, the recorder and all
			// records, then replaces the old one. The switch is allowed only while the DAO is
			// still new.
			TrackVersion ver = TrackStorageInfo.GetTrackVersion(TrackRecorder.TrackInfo.ID);
			if (DAO.TrackVersion != ver)
			{
				IGateMessageWriterDAOSQL newDao = this.m_CreateDAO(ver);
				newDao.DeviceID = this.DAO.DeviceID;
				newDao.UserID = this.DAO.UserID;
				newDao.TrackPointId = this.DAO.TrackPointId;
				newDao.TrackRecorder = this.DAO.TrackRecorder;

				foreach (GateMessageRecord rec in DAO.GateMessageRecords)
				{
					newDao.AddRecord(rec);
				}
				
				// Update DAO
				SetDaoObject((DAOBase)newDao);
			}
		}

		private IGateMessageWriterDAOSQL m_CreateDAO()
		{
			return m_CreateDAO(TrackStorageInfo.GetTrackVersion(0));
		}

		private IGateMessageWriterDAOSQL m_CreateDAO(TrackVersion version)
		{
			if (version == TrackVersion.V6)
				return GateMessageDAOFactoryV6.GetDAOFactory().GetGateMessageWriterDAO();
			else if(version == TrackVersion.V5) 
				return GateMessageDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
			else if(version == TrackVersion.Old) 
				return GateDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
			else
				throw new InvalidOperationException("Unknown track version " + version.ToString());
		}

		protected virtual IGateMessageWriterDAOSQL DAO
		{
			get {return (IGateMessageWriterDAOSQL)DaoBaseObject;}
		}

		public override string ToString()
		{
			return string.Format("Save = {0} TrackPoint = {1}", m_bSaveFlag, m_tpUse);
		}

		public GateMessage ToGateMessage()
		{
            // Uses the track point's time as the message time, along with the cached track info
            // ID, which stays 0 unless Update stored the point.
            return new GateMessage(this.LongID, this.TrackPoint, this.Records.ToArray(), this.TrackPoint.UTC, this.UserID, this.DeviceID, m_iTrackInfoID);
		}

		public static int RemoveGateMessages(int iUserID, int iCount)
		{
			// These static removal calls use the writer DAO from GateDAOFactory, the same one
			// m_CreateDAO picks for TrackVersion.Old.
			GateMessageWriterDAOSQL _DAO = (GateMessageWriterDAOSQL)GateDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
			return _DAO.RemoveGateMessages(iUserID, iCount);
		}

		public static int RemoveGateMessageRecords(int iMsgFieldID, int iCount)
		{
			GateMessageWriterDAOSQL _DAO = (GateMessageWriterDAOSQL)GateDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
			return _DAO.RemoveGateMessageRecords(iMsgFieldID, iCount);
		}

		public static int RemoveGateMessagesByPeriod(List<long> lstTrackDataIDs, DateTime dtPeriod, int iCount)
		{
			// A null or empty list returns 0 without reaching the DAO.
			if (lstTrackDataIDs == null || lstTrackDataIDs.Count == 0)
				return 0;

			GateMessageWriterDAOSQL _DAO = (GateMessageWriterDAOSQL)GateDAOFactory.GetDAOFactory().GetGateMessageWriterDAO();
			return _DAO.RemoveGateMessagesByPeriod(lstTrackDataIDs, dtPeriod, iCount);
		}

		internal void RemoveRecord(GateMessageRecord record)
		{
			this.DAO.RemoveRecord(record);
		}
	} //end class GateMessageWriter 
} //end namespace
