/*
 * Subclass of ProviderMessageReaderDAO adding nothing beyond a constructor.
 */
namespace Privitix.Message.DAO
{	
	public class ProviderMessageReaderDAOMySQL : ProviderMessageReaderDAO
	{				
		public ProviderMessageReaderDAOMySQL() : base() 
		{
		}    
	}
}
