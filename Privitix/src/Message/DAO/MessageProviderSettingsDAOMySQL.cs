/*
 * MySQL provider settings DAO, adding nothing beyond the base constructor.
 */
namespace Privitix.Message.DAO
{
	public class MessageProviderSettingsDAOMySQL : MessageProviderSettingsDAOSQL
	{
		public MessageProviderSettingsDAOMySQL() : base()
		{

		}
	}
}
