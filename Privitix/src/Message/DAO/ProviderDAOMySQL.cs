/*
 * MySQL message provider DAO, adding nothing beyond the base constructor.
 */
namespace Privitix.Message.DAO
{
	public class ProviderDAOMySQL : ProviderDAOSQL
	{
		public ProviderDAOMySQL()  : base ()
		{
		}
	}
}
