using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Cell.Directory.DAO;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// The BO class for reading operations on cell_measure.
	/// </summary>
	public class CellMeasureReader:BOReaderBase
	{
		#region methods
		/// <summary>
		/// Called by the constructor.
		/// </summary>
		public CellMeasureReader()
		{
			// The DAO is set on the base class. m_DAO below casts it back, so the two types must
			// stay the same.
			base.DaoBaseObject = new CellMeasureReaderDAO();
		}

		/// <summary>
		/// Returns measurements of a cell in database.
		/// </summary>
		/// <param name="lngCellHash">The cell to get survey from.</param>
		public IEnumerable<CellMeasureBag> GetByCellHash(long lngCellHash)
		{
			// This returns a lazy sequence, and the query runs when the caller enumerates it.
			return m_DAO.GetByCellHash(lngCellHash);
		}
		#endregion methods

		#region properties
		/// <summary>
		/// Gets the DAO class as CellMeasureReaderDAO.
		/// </summary>
 		private CellMeasureReaderDAO m_DAO
		{
			get
			{
				return (CellMeasureReaderDAO)base.DaoBaseObject;
			}
		}
		#endregion properties
	}
}
