/*
 * Reads cell_tower rows that share one cell hash and turns each into a CellTowerBag. GetByCellHash
 * stores its query in m_strSQL, GetSqlCommand hands that query to the base reader, and each row
 * returned by Execute is mapped by m_ReaderToBag.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;

namespace WelmeRel.Cell.Directory.DAO
{
	/// <summary>
	/// The DAO class reading the cell_tower table.
	/// </summary>
	public class CellTowerReaderDAO: DAOReaderBase
	{
		#region declarations
		private String m_strSQL = null;
		#endregion declarations
		
		#region methods
		private CellTowerBag m_ReaderToBag(IDataReader reader)
		{
			// Position takes longitude first, then latitude, then altitude.
			CellTowerBag bag = new CellTowerBag(
				base.GetInteger("mcc"),
				base.GetInteger("mnc"),
				base.GetInteger("cellid"),
				new Privitix.Geo.Position(
					base.GetDouble("longitude"),
					base.GetDouble("latitude"),
					base.GetDouble("altitude")),
					base.GetDouble("proximity"),
					base.GetInteger("cell_tower_id"),
					base.GetUtcDateTime("modified"),
					base.GetUtcDateTime("calculated"),
					base.GetInteger("source"));

			return bag;
		}


		/// <summary>
		/// Returns a cell reception in cell_tower.
		/// </summary>
		/// <param name="lngCellHash">The cell to get the received from.</param>
		public IEnumerable<CellTowerBag> GetByCellHash(long lngCellHash)
		{
			// This method is an iterator, so the query is stored only when enumeration starts, and
			// m_strSQL then holds the cell hash of whichever call began enumerating last.
			m_strSQL = "SELECT * FROM cell_tower WHERE cell_hash = " + lngCellHash;
			
			foreach (IDataReader reader in Execute())
			{
				yield return m_ReaderToBag(reader);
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
