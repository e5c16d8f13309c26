using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Cell.Directory.DAO;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// The BO class for reading operations on cell_tower.
	/// </summary>
	public class CellTowerReader:BOReaderBase
	{
		#region methods
		/// <summary>
		/// Called by the constructor.
		/// </summary>
		public CellTowerReader()
		{
			base.DaoBaseObject = new CellTowerReaderDAO();
		}
	
		/// <summary>
		/// Returns a cell reception in cell_tower.
		/// </summary>
		/// <param name="lngCellHash">The cell to get reception from.</param>
		public IEnumerable<CellTowerBag> GetByCellHash(long lngCellHash)
		{
			return m_DAO.GetByCellHash(lngCellHash);
		}
		#endregion methods

		#region propertes
		/// <summary>
		/// Gets the DAO class as CellTowerReaderDAO.
		/// </summary>
		private CellTowerReaderDAO m_DAO
		{
			get
			{
				return (CellTowerReaderDAO)base.DaoBaseObject;
			}
		}
		#endregion properties
	}
}
