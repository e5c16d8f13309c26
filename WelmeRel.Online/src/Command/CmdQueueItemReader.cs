/*
 * Reads command queue items by forwarding each query to a command-queue reader DAO, which is
 * fetched from the gate DAO factory when the reader is built. Most methods pass their arguments
 * through unchanged. The single-ID lookup wraps its ID in a one-element array. The shorter
 * updated-list overload fixes the special-item flag to true.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Threading;
using WelmeRel.Online.Command.DAO;

namespace WelmeRel.Online.Command
{
	public class CmdQueueItemReader : QueueItemReader
	{
		public CmdQueueItemReader()
		{
			// Stored in the base class field so that the DAO property can cast it back; any other
			// type stored there would make that cast throw InvalidCastException.
			DaoBaseObject = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetCmdQueueItemReaderDAO();
		}
		
		public IEnumerable<CmdQueueItemBag> GetQueueListByApplication(
			int iApplicationID, 
			DateTime dtFrom, 
			DateTime dtTo, 
			bool bFilterSystemCommands, 
			List<DeliveryStatus> statusList)
		{
			return DAO.GetQueueListByApplication(iApplicationID, dtFrom, dtTo, bFilterSystemCommands, statusList);
		}
		
		public IEnumerable<CmdQueueItemBag> GetUpdatedQueueListByApplication(
			int iApplicationID, 
			DateTime dtFrom, 
			DateTime dtTo, 
			bool bFilterSystemCommands, 
			List<DeliveryStatus> statusList)
		{
			// Callers of this overload always get special items included; only the six-argument
			// overload can pass false.
			bool bShowSpecial = true;
			return GetUpdatedQueueListByApplication(iApplicationID, dtFrom, dtTo, bFilterSystemCommands, statusList, bShowSpecial);
		}
		
		public IEnumerable<CmdQueueItemBag> GetUpdatedQueueListByApplication(
			int iApplicationID, 
			DateTime dtFrom, 
			DateTime dtTo, 
			bool bFilterSystemCommands, 
			List<DeliveryStatus> statusList, 
			bool bShowSpecial)
		{
			return DAO.GetUpdatedQueueListByApplication(iApplicationID, dtFrom, dtTo, bFilterSystemCommands, statusList, bShowSpecial);
		}
		
		public IEnumerable<CmdQueueItemBag> GetQueueList(DateTime dtStartTime, DateTime dtEndTime, List<DeliveryStatus> statusList, string strFullText, string strCommand)
		{
			return DAO.GetQueueList(dtStartTime, dtEndTime, statusList, strFullText, strCommand);
		}	

		public IEnumerable<CmdQueueItemBag> GetQueueListByDevice(int iDeviceID)
		{
			return DAO.GetQueueListByDevice(iDeviceID);
		}
		
		public CmdQueueItemBag GetLatestItem(int iUserID, string strCommandName, string strCommandArg)
		{
			return DAO.GetLatestItem(iUserID, strCommandName, strCommandArg);
		}
		
		public CmdQueueItemBag GetItemByID(long iCmdQueueItemID)
		{
			// The lookup runs with new long[] { id }, so ID 42 becomes { 42 }. It returns the
			// first item yielded, or null when nothing matches.
			foreach (CmdQueueItemBag item in GetItemByID(new long[] {iCmdQueueItemID}))
				return item;
			return null;
		}
		
		public IEnumerable<CmdQueueItemBag> GetItemByID(long[] arrCmdQueueItemID)
		{
			return DAO.GetItemByID(arrCmdQueueItemID);
		}
		
		public IEnumerable<CmdQueueItemBag> GetFailedGuaranteed()
		{
			return DAO.GetFailedGuaranteed();
		}
		
		public int GetQueueItemCount(int iClientUserID, string strCommandName, DateTime dtSince)
		{
			return DAO.GetQueueItemCount(iClientUserID, strCommandName, dtSince);
		}
		
		protected CmdQueueItemReaderDAO DAO
		{
			get
			{
				// An explicit reference cast, so it yields null when DaoBaseObject is null and
				// throws when it holds another type.
				return (CmdQueueItemReaderDAO)DaoBaseObject;
			}
		}
	}
}
