using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
    /// <summary>
    /// List of track points stored in the track_data table.
    /// </summary>
    public abstract class TrackDataListDAOSQL : DAOList
    {
        #region Variables

        int _iTrackInfoID = 0;
        bool _bSetTrackInfoIDbyUpdate = false;

        DataRow _rowLastAdded = null;
        long _lngLastAddedTrackDataID = 0;

        #endregion // Variables

        #region Constructor
        protected TrackDataListDAOSQL(string strTableName) : base(strTableName)
        {
        }
        #endregion // Constructor

        #region Implements DAOList

        /// <summary>
        /// A reload resets the pending state. LastAddedTrackDataID is kept.
        /// </summary>
        protected override void OnLoaded(string strTableName)
        {
            _rowLastAdded = null;
            _iTrackInfoID = 0;
            _bSetTrackInfoIDbyUpdate = false;
        }

        /// <summary>
        /// ID of the last track_data id after an update.
        /// </summary>
        public virtual long LastAddedTrackDataID
        {
            // Holds the value from the most recent Update that had added rows; 0 before that.
            get { return _lngLastAddedTrackDataID; }
        }

        /// <summary>
        /// Get/set the track info id
        /// </summary>
        public virtual int TrackInfoID
        {
            get { return _iTrackInfoID; }
            set
            {
                _iTrackInfoID = value;
                _bSetTrackInfoIDbyUpdate = true;
            }
        }

        /// <summary>
        /// Appends a row to the dataset
        /// </summary>
        /// <param name="tpNew">the newly created track point</param>
        /// <param name="iSequenceNum">monotonic increasing sequence number</param>
        /// <returns>the row number (prior to Update())</returns>
        public virtual int Add(TrackPoint tpNew, int iSequenceNum)
        {
            // Rows added before TrackInfoID is known are marked so Update stamps them with the
            // final ID.
            if (_iTrackInfoID == 0)
            {
                _bSetTrackInfoIDbyUpdate = true;
            }

            DataRow row = this.BaseTable.NewRow();
            this.SetTrackData(row, tpNew, iSequenceNum);
            this.BaseTable.Rows.Add(row);
            _rowLastAdded = row;
            return this.Count - 1;
        }

        /// <summary>
        /// Throws InvalidOperationException if TrackInfoID is still 0. Stamps the ID on added rows,
        /// saves, records the last row's ID, then clears the DataSet so the next batch starts
        /// empty.
        /// </summary>
        public override void Update()
        {
            if (_iTrackInfoID == 0) throw new System.InvalidOperationException("TrackInfoID must be set before Update() is called");

			// set track_info_id on new rows
			if (_bSetTrackInfoIDbyUpdate)
			{
				foreach (DataRow row in this.BaseTable.Rows)
				{
					if (row.RowState == DataRowState.Added)
					{
						this.SetInteger(row, "track_info_id", _iTrackInfoID);
					}
				}
				_bSetTrackInfoIDbyUpdate = false;
			}

            // Must come after the stamping so inserted rows carry the real track_info_id.
            base.Update();

			// get last track_data_id if insert was successful
            if (_rowLastAdded != null) _lngLastAddedTrackDataID = GetTrackDataID(_rowLastAdded);
			_rowLastAdded = null;

			// Clearing after the ID is read; clearing first would detach _rowLastAdded.
			DataSet.Clear();
        }

        protected abstract void SetTrackData(DataRow row, TrackPoint tp, int iSequenceNum);
        protected abstract long GetTrackDataID(DataRow row);


        protected override Type GetItemType()
        {
            throw new NotImplementedException("TrackDataListDAOMSSQL.GetItemType() The method or operation is not implemented.");
        }
        #endregion // Implements DAOList

    }
}
