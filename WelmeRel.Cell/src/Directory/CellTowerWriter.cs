using Privitix.DAO;
using WelmeRel.Cell.Directory.DAO;

namespace WelmeRel.Cell.Directory
{
	/// <summary>
	/// The BO class for writing operations on the cell_tower.
	/// </summary>
	public class CellTowerWriter:BOItem
	{
		#region methods
		/// <summary>
		/// Called by the constructor.
		/// </summary>
		public CellTowerWriter()
		{
			SetDaoObject(new CellTowerWriterDAO());
		}
		#endregion methods


		#region properties

		/// <summary>
		/// Updates a cell tower.
		/// </summary>
		/// <param name="bag">The cell to use as replacement for the current one.</param>
		public void UpdateTower(CellTowerBag bag)
		{
			m_DAO.UpdateTower(bag);
		}

		/// <summary>
		/// Adds a cell tower.
		/// </summary>
		/// <param name="bag">The cell to add.</param>
		public void AddTower(CellTowerBag bag)
		{
			m_DAO.AddTower(bag);
		}

		private CellTowerWriterDAO m_DAO
		{
			get 
			{
				return (CellTowerWriterDAO)DaoBaseObject;
			}
		}
		#endregion properties
	}
}
