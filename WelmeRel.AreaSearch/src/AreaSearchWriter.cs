/*
 * Adds area search queries through the writer DAO from the factory; AddQuery returns whatever int
 * the DAO gives back.
 */
using Privitix.DAO;
using WelmeRel.AreaSearch.DAO;
using Jayrock.Json;

namespace WelmeRel.AreaSearch
{
	public class AreaSearchWriter : BOBase
	{
		public AreaSearchWriter()
		{
			SetDaoObject(AreaSearchDAOFactory.GetDAOFactory().GetAreaSearchWriterDAO());
		}
		#region DAO
		public AreaSearchWriterDAO DAO
		{
			// Relies on SetDaoObject storing its argument in DaoBaseObject.
			get { return ((AreaSearchWriterDAO)DaoBaseObject); }
		}

		#region AddQuery
		public int AddQuery(AreaSearchQuery query)
		{
			return DAO.AddQuery(query);
		}
		#endregion AddQuery
		#endregion DAO

	}
}
