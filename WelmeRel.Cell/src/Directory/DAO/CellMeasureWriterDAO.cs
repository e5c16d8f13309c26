using System;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Cell.Directory.DAO
{
	/// <summary>
	/// The DAO class for writing the cell_measure table.
	/// </summary>
	public class CellMeasureWriterDAO : DAOItem
	{
		#region methods
		/// <summary>
		/// Constructs a DAO class for the cell_measure.
		/// </summary>
		public CellMeasureWriterDAO()
			: base("cell_measure")
		{
		}

		/// <summary>
		/// Load the data based on given ID.
		/// </summary>
		/// <param name="iID">The ID to load.</param>
		public override void LoadByID(int iID)
		{
			throw new NotImplementedException("CellMeasureWriterDAO.LoadByID(int) is not implemented");
		}

		/// <summary>
		/// Updates a measure.
		/// </summary>
		/// <param name="bag">The measure to use as replacement for the current one.</param>
		public void UpdateMeasure(CellMeasureBag bag)
		{
			// This needs an existing row with the bag's ID. Fill has to run first, because
			// BaseDataRow is read from what it loaded.
			Fill("SELECT * FROM cell_measure WHERE cell_Measure_id = " + bag.ID);
			DataRow row = BaseDataRow;
			m_BagToRow(bag, row);
		}

		/// <summary>
		/// Adds a measure.
		/// </summary>
		/// <param name="bag">The measure to add.</param>
		public void AddMeasure(CellMeasureBag bag)
		{
			// A new row gets all of its columns from the bag. When it is saved depends on the base
			// class.
			DataRow row = BaseTable.NewRow();
			m_BagToRow(bag, row);
			BaseTable.Rows.Add(row);
		}

		/// <summary>
		/// The same mapping is shared by add and update, so a column added here shows up in both.
		/// </summary>
		private void m_BagToRow(CellMeasureBag bag, DataRow row)
		{
			base.SetInteger(row, "mcc", bag.MCC);
			base.SetInteger(row, "mnc", bag.MNC);
			base.SetInteger(row, "cellid", bag.CellID);
			base.SetDouble(row, "signal_level", bag.SignalLevel);
			// cell_hash is stored next to its parts so that the readers can look rows up by a
			// single column.
			base.SetLong(row, "cell_hash", bag.CellHash);
			base.SetTrackPoint(row, bag.TrackPoint);
			base.SetInteger(row, "user_id", bag.UserID);
			base.SetInteger(row, "device_id", bag.DeviceID);
		}
		#endregion methods

		#region DAOItem implementation
		public override string BOType
		{
			get
			{
				return null;//not used
			}
			set
			{
				//no implementation
			}
		}
		#endregion DAOItem implementation
	}
}
