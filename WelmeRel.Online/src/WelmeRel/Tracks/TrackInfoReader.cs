/*
 * Read-only query front for track summaries. Every per-user overload funnels into the
 * list-and-range form, using DateTime.MinValue to DateTime.MaxValue when no range is given, and
 * the DAO does the actual lookup.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using WelmeRel.Tracks.DAO;
using Privitix.DAO;

namespace WelmeRel.Tracks
{
	public class TrackInfoReader : BOReaderBase, ITrackInfoReader 
	{
		public TrackInfoReader() 
		{
			base.DaoBaseObject = TrackDAOFactory.GetDAOFactory().GetTrackInfoReaderDAO();
		}

        /// <summary>
        /// Virtual so a subclass can supply another DAO; the base object must hold a
        /// TrackInfoReaderDAOSQL or the cast throws.
        /// </summary>
        protected virtual TrackInfoReaderDAOSQL DAO {  get { return (TrackInfoReaderDAOSQL)base.DaoBaseObject; } }

		#region ITrackInfoReader members

		public IEnumerable<TrackInfoBag> GetTrackInfoById(IEnumerable<int> iArrTrackInfoIds)
		{
			return DAO.GetTrackInfos(iArrTrackInfoIds);
		}

		public IEnumerable<TrackInfoBag> GetTrackInfoByUser(int iUserId)
		{
			// A single user id is wrapped into a one-element array so that all overloads share one
			// DAO call.
			return GetTrackInfoByUser(new int[1] { iUserId }, DateTime.MinValue, DateTime.MaxValue);
		}

		public IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> iArrUserId)
		{
			return GetTrackInfoByUser(iArrUserId, DateTime.MinValue, DateTime.MaxValue);
		}

		public IEnumerable<TrackInfoBag> GetTrackInfoByUser(int iUserId, DateTime start, DateTime stop)
		{
			return GetTrackInfoByUser(new int[1] { iUserId}, start, stop);
		}

		public IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> iArrUserId, DateTime start, DateTime stop)
		{
			return DAO.GetTrackInfoByUser(iArrUserId, start, stop);
		}

		#endregion
	}
}
