/*
 * Abstract reader base for queue items, adding nothing to BOReaderBase.
 */
namespace Privitix.Message
{
	public abstract class QueueItemReader : Privitix.DAO.BOReaderBase
	{
		protected QueueItemReader()
		{
		}
	}
}
