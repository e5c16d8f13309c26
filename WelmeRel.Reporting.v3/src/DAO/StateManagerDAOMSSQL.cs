/*
 * Adds no members; StateManagerDAOSQL picks the date expression from DAOFactory.DatabaseType.
 */
namespace WelmeRel.Reporting.v3.DAO
{
	public class StateManagerDAOMSSQL: StateManagerDAOSQL
	{
		

		public StateManagerDAOMSSQL():base()
		{
			

		}

	}
}
