using System;
using System.Collections.Generic;
using Privitix.Message.DAO;


namespace Privitix.Message {

	/// <summary>
	/// Message status reader
	/// </summary>
	public class ProviderMessageReader : QueueItemReader {

		/// <summary>
		/// Binds this reader to the SQL provider-message DAO; m_DAO casts to that type.
		/// </summary>
		public ProviderMessageReader()
			:
			base() {
			DaoBaseObject = MessageDAOFactory.GetDAOFactory().GetProviderMessageReaderDAOSQL();
		}

		/// <summary>
		/// Returns per-status, direction and transport message counts for the period.
		/// </summary>
		public IEnumerable<ProviderMessageUsageBag> GetUsage(DateTime dtStart, DateTime dtEnd) {
			return m_DAO.GetUsage(dtStart, dtEnd);
		}

		/// <summary>
		/// Gets message details of transfered messages
		/// </summary>
		/// <param name="dtStartTime">Starttime for search</param>
		/// <param name="dtEndTime">Stoptime for search</param>
		/// <param name="statusList">list of desired statuses</param>
		/// <param name="strFullText">string to search</param>
		/// <returns></returns>
		public IEnumerable<ProviderMessageBag> GetQueueList(DateTime dtStartTime, DateTime dtEndTime, List<DeliveryStatus> statusList, string strFullText) {
			// An empty string is always passed as the last DAO argument.
			return m_DAO.GetQueueList(dtStartTime, dtEndTime, statusList, strFullText, String.Empty);
		}


		public IEnumerable<ProviderMessageBag> GetQueueListByDevice(int iDeviceID) {
			return m_DAO.GetQueueListByDevice(iDeviceID);
		}

		/// <summary>
		/// Throws InvalidCastException if DaoBaseObject is replaced by another DAO type.
		/// </summary>
		private ProviderMessageReaderDAO m_DAO { get { return (ProviderMessageReaderDAO)DaoBaseObject; } }
	}
}
