using System.Collections.Generic;
using System;
using System.Linq;
using NLog;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing
{
	public abstract class TrackGateDataReader : GateDataReader, ITrackInfoReader, IGateMessageReader
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Constructor
		/// </summary>
		public TrackGateDataReader()
		{
			DaoBaseObject = GateDAOFactory.GetDAOFactory().GetTrackGateDataReaderDAO();
		}

		/// <summary>
		/// Get all TrackBags in Filtered DB where UserID is in iArrUserId list
		/// </summary>
		public virtual IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> iArrUserId, DateTime utcFrom, DateTime utcTo)
		{
            // Without a post processor, ID 0 is passed to the data layer.
            int ppID = PostProcessor != null ? PostProcessor.ID : 0;
            return TrackDAO.GetTrackInfoByUser(iArrUserId, utcFrom, utcTo, ppID);
		}

		/// <summary>
		/// Get the TrackInfoBag for the specified TrackInfoID.
		/// </summary>
		public virtual IEnumerable<TrackInfoBag> GetTrackInfoById(IEnumerable<int> iArrTrackInfoIds)
		{
            int ppID = PostProcessor != null ? PostProcessor.ID : 0;
            return TrackDAO.GetTrackInfoById(iArrTrackInfoIds, ppID);
        }

		/// <summary>
		/// The cast assumes the constructor's DAO is a TrackGateDataReaderDAOSQL; a subclass
		/// swapping DaoBaseObject must keep that type or override this.
		/// </summary>
		protected virtual TrackGateDataReaderDAOSQL TrackDAO
		{
			get
			{
				return (TrackGateDataReaderDAOSQL)DaoBaseObject;
			}
		}

		protected virtual GateMessageReaderCombinedDAO MessageDAO
		{
			get
			{
                // Created lazily on first use and then reused; the check is not locked, so
                // concurrent first calls may each create one.
                if (m_msgReaderDAO == null)
                {
                    m_msgReaderDAO = new GateMessageReaderCombinedDAO(); 
                }

                return m_msgReaderDAO;
			}
		}

        private GateMessageReaderCombinedDAO m_msgReaderDAO = null;

		/// <summary>
		/// Find one GateMesage for the given user and time
		/// </summary>
		public virtual GateMessage FindGateMessage(int iUserID, DateTime time)
		{
			// Only trips covering that exact instant are considered, since start and end of the
			// span are the same time.
			IEnumerable<TrackInfoBag> tiBags = new TrackInfoReader().GetTrackInfoByUser(iUserID, time, time);

			// Every message of each matching trip is loaded regardless of time, then narrowed by
			// nearness below.
			var gateMsgs = tiBags.SelectMany(tf => GetGateMessageByTrackInfo(tf.ID, DateTime.MinValue, DateTime.MaxValue, false)).ToList();

			// Sorting by absolute distance from the requested time puts the closest message first;
			// ties keep no defined order.
			gateMsgs.Sort((left, right) =>
			{
				double diffLeft = Math.Abs((left.TrackPoint.UTC - time).TotalSeconds);
				double diffRight = Math.Abs((right.TrackPoint.UTC - time).TotalSeconds);
				return diffLeft.CompareTo(diffRight);
			});

			// Returns null when no trip covers the time or the trips hold no messages.
			return gateMsgs.FirstOrDefault();
		}

		/// <summary>
		/// Gets all gatemessages within the trackinfo specified by the given ID
		/// </summary>
		/// <param name="bValid">FALSE means the validated flag MATTERS NOT while TRUE means validated flag MUST BE true</param>
        [Obsolete("2017-01-25 by Alex B")]
        public virtual IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, long lStartIndex, int iCount, DateTime utcStart, DateTime utcStop, bool bValid, IEnumerable<string> arrVariables)
        {
            // Index, count, variable list and ordering are accepted but ignored.
            return GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid);
        }

        public virtual IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, DateTime utcStart, DateTime utcStop, bool bValid)
        {
            return MessageDAO.GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid);
        }


		/// <summary>
		/// Get all GateMessages for all TrackInfo's in the given time span. Note: This method might return the wrong gatemessage if the gate message bridges over two trackinfo's (trips). This can happen rarely when the GPS signal was off when a trip was ended and then start again.
		/// </summary>
        [Obsolete("2017-01-25 by Alex B. Note: index, count variables and sorting is not applied")]
        public virtual IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, long lStartIndex, int iCount, DateTime utcStart, DateTime utcStop, bool bValid, IEnumerable<string> arrVariables, bool bAscending)
		{
			// Get TrackInfos for given userid
            return GetGateMessageByUser(iUserID, utcStart, utcStop, bValid);
		}

        public virtual IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, DateTime utcStart, DateTime utcStop, bool bValid)
        {
            // The same time span filters both the trips and the messages inside each trip, and the
            // list is materialized before returning.
            return new TrackInfoReader().GetTrackInfoByUser(iUserID, utcStart, utcStop)
                .SelectMany(ti => GetGateMessageByTrackInfo(ti.ID, utcStart, utcStop, bValid))
                .ToList();
        }
	}
}
