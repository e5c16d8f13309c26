/*
 * MSSQL message field writer that names MessageField as its item type.
 */
using System;

namespace Privitix.Message.DAO
{
	public class MessageFieldWriterDAOMSSQL : MessageFieldWriterDAOSQL
	{
		protected override Type GetItemType()
		{
			return typeof(MessageField);
		}
	}
}
