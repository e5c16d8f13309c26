/*
 * MySQL message field writer that names MessageField as its item type.
 */
using	System;

using Privitix.DAO;

namespace Privitix.Message.DAO
{
	public class MessageFieldWriterDAOMySQL : MessageFieldWriterDAOSQL
	{
		protected override Type GetItemType()
		{
			return typeof(MessageField);
		}
	}
}
