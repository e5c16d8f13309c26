/*
 * MSSQL provider settings DAO, adding nothing beyond the base constructor.
 */
namespace Privitix.Message.DAO
{
	public class MessageProviderSettingsDAOMSSQL : MessageProviderSettingsDAOSQL
	{
		public MessageProviderSettingsDAOMSSQL() : base()
		{

		}
	}
}
