/*
 * MSSQL message provider DAO, adding nothing beyond the base constructor.
 */
namespace Privitix.Message.DAO
{
	public class ProviderDAOMSSQL : ProviderDAOSQL
	{
		public ProviderDAOMSSQL()  : base ()
		{
		}		
	}
}
