/*
 * Derives from GateMessageReaderDAOSQL without adding or overriding any member.
 */
namespace WelmeRel.Online.Message.DAO
{
	public class GateMessageReaderDAOMSSQL: GateMessageReaderDAOSQL
	{
	}
}
