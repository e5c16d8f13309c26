using Privitix.DAO;
using WelmeRel.Cell.Directory.DAO;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// The BO class for writing operations on the cell_measure.
	/// </summary>
	public class CellMeasureWriter:BOItem
	{
		#region methods
		/// <summary>
		/// Called by the constructor.
		/// </summary>
		public CellMeasureWriter()
		{
			// The writer DAO registered here is the type that m_DAO casts to.
			SetDaoObject(new CellMeasureWriterDAO());
		}
		#endregion methods

		#region properties
		/// <summary>
		/// Updates a measure.
		/// </summary>
		/// <param name="bag">The cell to use as replacement for the current one.</param>
		public void UpdateMeasure(CellMeasureBag bag)
		{
			// The bag's ID must name an existing cell_measure row.
			m_DAO.UpdateMeasure(bag);
		}

		/// <summary>
		/// Adds a measure.
		/// </summary>
		/// <param name="bag">The cell to add.</param>
		public void AddMeasure(CellMeasureBag bag)
		{
			// A new measure is added as a new row.
			m_DAO.AddMeasure(bag);
		}

		private CellMeasureWriterDAO m_DAO
		{
			get 
			{
				return (CellMeasureWriterDAO)DaoBaseObject;
			}
		}
		#endregion properties
	}
}
