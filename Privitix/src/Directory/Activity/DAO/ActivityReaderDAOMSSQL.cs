/*
 * Uses ActivityReaderDAOSQL's query building and row reading unchanged.
 */
using Privitix.DAO;

namespace Privitix.Directory.Activity.DAO
{
	public class ActivityReaderDAOMSSQL : ActivityReaderDAOSQL
	{
		public ActivityReaderDAOMSSQL()
		{
		}
	}

}
