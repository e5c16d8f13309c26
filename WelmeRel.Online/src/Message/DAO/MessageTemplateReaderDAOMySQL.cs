/*
 * Concrete MessageTemplateReaderDAOSQL subclass with an empty constructor; all queries are
 * inherited.
 */
namespace WelmeRel.Online.Message.DAO
{
	public class MessageTemplateReaderDAOMySQL : MessageTemplateReaderDAOSQL
	{
		public MessageTemplateReaderDAOMySQL()
		{
		}
	}
}
