using System;
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Command;

namespace WelmeRel.Reporting.v3.CoreExtensions
{
	/// <summary>
	/// Command queue lookups the core reader lacks.
	/// </summary>
	public class CmdQueueItemReaderExt
	{
		/// <summary>
		/// The queued commands of a user (as client) in the period with one of the statuses, the
		/// command name and the text (both optional).
		/// </summary>
		public IEnumerable<CmdQueueItemBag> GetQueueListByUserID(DateTime dtStartTime, DateTime dtEndTime, List<DeliveryStatus> statusList, string strFullText, string strCommand, int iUserID)
		{
			List<CmdQueueItemBag> lstItems = new List<CmdQueueItemBag>();
			foreach (CmdQueueItemBag item in new CmdQueueItemReader().GetQueueList(dtStartTime, dtEndTime, statusList, strFullText, strCommand))
			{
				if (item.ClientUserID == iUserID)
					lstItems.Add(item);
			}
			return lstItems;
		}
	}
}
