using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Cell.Directory.DAO
{
	/// <summary>
	/// The DAO class for reading the cell_measure table.
	/// </summary>
	public class CellMeasureReaderDAO: DAOReaderBase
	{
		#region declarations
		private String m_strSQL = null;
		#endregion declarations
		
		#region methods
		/// <summary>
		/// Convert a row to a bag.
		/// </summary>
		/// <param name="reader">The data reader holding row values.</param>
		/// <returns>The row in a bag container.</returns>
		protected CellMeasureBag ReaderToBag(IDataReader reader)
		{
			CellMeasureBag bag = new CellMeasureBag(
				base.GetInteger("mcc"),
				base.GetInteger("mnc"),
				base.GetInteger("cellid"),
				base.GetDouble("signal_level"),
				base.GetTrackPoint(),
				base.GetLong("cell_measure_id"),
				base.GetInteger("user_id"),
				base.GetInteger("device_id"));

			return bag;
		}


		/// <summary>
		/// Returns a cell measurement in cell_measure.
		/// </summary>
		/// <param name="lngCellHash">The cell to get the measures from.</param>
		/// <returns>The measures received, empty list if no measures.</returns>
		public IEnumerable<CellMeasureBag> GetByCellHash(long lngCellHash)
		{
			// The SQL is kept in a field because Execute pulls it back through GetSqlCommand. It
			// has to be set before the loop starts running.
			m_strSQL = "SELECT * FROM cell_measure WHERE cell_hash = " + lngCellHash;

			// This is an iterator, so the query runs only when the caller enumerates the result.
			// It yields nothing if no rows match.
			foreach (IDataReader reader in Execute())
			{
				// Every row becomes one bag. The cell hash is worked out again from mcc, mnc and
				// cellid rather than read from the row.
				yield return ReaderToBag(reader);
			}
		}
		#endregion methods 

		#region DAOBase implementation
		protected override string GetSqlCommand()
		{
			return m_strSQL;			
		}
		#endregion DAOBase implementation
	}
}
