/*
 * Exposes one static call that gets the latest-record writer DAO from GateDAOFactory and deletes a
 * user's latest records for the given period, returning the count the DAO reports.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;
using NLog;

namespace WelmeRel.Online.Message
{
	public class GateMessageRecordLatestWriter : BOBase
	{
		public static int RemoveGateRecordLatestByPeriod(int iUserID, DateTime dtFrom, DateTime dtTo)
		{
			GateMessageRecordLatestWriterDAO _DAO = (GateMessageRecordLatestWriterDAO)GateDAOFactory.GetDAOFactory().GetGateMessageRecordLatestWriterDAO();
			return _DAO.RemoveGateRecordLatestByPeriod(iUserID, dtFrom, dtTo);
		}
	}
}
