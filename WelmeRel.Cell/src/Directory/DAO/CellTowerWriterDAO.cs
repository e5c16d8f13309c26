using System;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Cell.Directory.DAO
{
	/// <summary>
	/// The DAO class for writing the cell_tower table.
	/// </summary>
	public class CellTowerWriterDAO : DAOItem
	{
		#region methods
		/// <summary>
		/// Constructs a DAO class for the cell_tower.
		/// </summary>
		public CellTowerWriterDAO()
			: base("cell_tower")
		{
		}

		/// <summary>
		/// Load the data based on given ID.
		/// </summary>
		/// <param name="iID">The ID to load.</param>
		/// <exception cref="NotFoundException">Thrown if ID was not found.</exception>
		public override void LoadByID(int iID)
		{
			// Loads the tower row, or throws if there is no such ID.
			Fill("SELECT * FROM cell_tower WHERE cell_tower_id = " + iID);
			if (IsBaseEmpty)
			{
				throw new NotFoundException(String.Format("ID {0} not found in cell_tower", iID));
			}
		}

		/// <summary>
		/// Updates a cell tower.
		/// </summary>
		/// <param name="bag">The cell to use as replacement for the current one.</param>
		public void UpdateTower(CellTowerBag bag)
		{
			// Fill loads the row for the bag's ID so that BaseDataRow points at it before the
			// values are copied in.
			Fill("SELECT * FROM cell_tower WHERE cell_tower_id = " + bag.ID);
			DataRow row = BaseDataRow;
			m_BagToRow(bag, row);
		}

		/// <summary>
		/// Adds a cell tower.
		/// </summary>
		/// <param name="bag">The cell to add.</param>
		public void AddTower(CellTowerBag bag)
		{
			DataRow row = BaseTable.NewRow();
			m_BagToRow(bag, row);
			BaseTable.Rows.Add(row);
		}

		private void m_BagToRow(CellTowerBag bag, DataRow row)
		{
			base.SetInteger(row, "mcc", bag.MCC);
			base.SetInteger(row, "mnc", bag.MNC);
			base.SetInteger(row, "cellid", bag.CellID);
			base.SetLong(row, "cell_hash", bag.CellHash);
			// Position must not be null here, or this line throws.
			base.SetDouble(row, "longitude", bag.Position.Longitude);
			base.SetDouble(row, "latitude", bag.Position.Latitude);
			base.SetDouble(row, "altitude", bag.Position.Altitude);
			base.SetDouble(row, "proximity", bag.Proximity);
			// modified is always stamped with the current UTC time, so the Modified value in the
			// bag is ignored when writing.
			base.SetUtcDateTime(row, "modified", DateTime.UtcNow);
			// For a bag made with the short constructor, Calculated is still DateTime.MinValue.
			base.SetUtcDateTime(row, "calculated", bag.Calculated);
			base.SetInteger(row, "source", bag.Source);
		}
		#endregion methods

		#region DAOBase implementation
		public override string BOType
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		
		#endregion DAOBase implementation
	}
}
