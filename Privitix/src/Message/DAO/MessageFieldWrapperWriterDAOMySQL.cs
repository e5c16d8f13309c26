/*
 * MySQL variant of the message field wrapper writer, adding nothing to its base.
 */
namespace Privitix.Message.DAO
{
	public class MessageFieldWrapperWriterDAOMySQL : MessageFieldWrapperWriterDAOSQL
	{
	}
}
