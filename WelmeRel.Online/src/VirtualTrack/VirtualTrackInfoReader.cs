/*
 * Gathers gate messages or fat points for a user across the periods in which that user's virtual
 * track was linked to a parent user. The DAO yields one bag per linked period. Each bag's range is
 * clipped to the requested window and passed, with the parent's ID, to a caller-supplied delegate
 * that does the fetching. Results are appended to the caller's list, skipping items the list
 * already contains. Both methods report whether that list is non-empty afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;
using Privitix.DAO;
using WelmeRel.Tracks.DAO;

using WelmeRel.Online.VirtualTrack.DAO;

namespace WelmeRel.Online.VirtualTrack
{
	public class VirtualTrackInfoReader : Privitix.DAO.BOReaderBase
	{
		public VirtualTrackInfoReader()
		{
			DaoBaseObject = new VirtualTrackInfoReaderDAO();
		}

        protected VirtualTrackInfoReaderDAO DAO
        {
            get
            {
                return (VirtualTrackInfoReaderDAO)DaoBaseObject;
            }
        }

        /// <summary>
        /// Each parent message is rebuilt under iUserID with a new record array and tagged with the
        /// parent's ID. The list may already hold items, so a true result does not mean anything
        /// new was added.
        /// </summary>
        public bool GetGateMessageByUser(int iUserID, DateTime utcStart, DateTime utcStop, VirtualTrackInfoGateMessageEventHandler eventHandler, List<GateMessage> lstMsg)
        {
            List<VirtualTrackInfoBag> lstVirtualTrackInfo = new List<VirtualTrackInfoBag>(m_GetVirtualTrackInfo(iUserID, utcStart, utcStop));
            
            foreach ( VirtualTrackInfoBag bag in lstVirtualTrackInfo )
            {
                // Clips the bag's period to the request. Example: a period from 08:00 with EndTime
                // MinValue (open) and a request for 09:00–17:00 gives 09:00–17:00. A bag EndTime
                // of 12:00 gives 09:00–12:00.
                DateTime start = (bag.StartTime > utcStart) ? bag.StartTime : utcStart;
                DateTime stop = (bag.EndTime != DateTime.MinValue && bag.EndTime < utcStop) ? bag.EndTime : utcStop;

                IEnumerable<GateMessage> lstResult = eventHandler(bag.ParentUserID, start, stop);

                foreach ( GateMessage gm in lstResult )
                {
                    List<GateMessageRecord> lstMessageRecord = new List<GateMessageRecord>(gm.Records);
                    GateMessage gmNew = new GateMessage(gm.LongID, gm.TrackPoint, lstMessageRecord.ToArray(), gm.ServerTimeStamp, iUserID, gm.DeviceID);

                    // Contains uses GateMessage's own equality, so what counts as a duplicate
                    // depends on how that type defines Equals.
                    if ( ! lstMsg.Contains(gmNew) )
                    {
                        gmNew.SetParentUserID(bag.ParentUserID);
                        lstMsg.Add(gmNew);
                    }
                }
            }

            return lstMsg.Count > 0;
        }
        
        /// <summary>
        /// Uses the same clipping and duplicate check as the message method, but fat points are
        /// added as returned, without being reassigned to iUserID.
        /// </summary>
        public bool GetFatPointsByUser(int iUserID, DateTime utcStart, DateTime utcStop, VirtualTrackInfoFatPointEventHandler eventHandler, List<Tracks.FatPoint> lstFatPoints)
        {
            List<VirtualTrackInfoBag> lstVirtualTrackInfo = new List<VirtualTrackInfoBag>(m_GetVirtualTrackInfo(iUserID, utcStart, utcStop));
            
            foreach ( VirtualTrackInfoBag bag in lstVirtualTrackInfo )
            {
                DateTime start = (bag.StartTime > utcStart) ? bag.StartTime : utcStart;
                DateTime stop = (bag.EndTime != DateTime.MinValue && bag.EndTime < utcStop) ? bag.EndTime : utcStop;

                IEnumerable<Tracks.FatPoint> tmpFatPoints = eventHandler(bag.ParentUserID, start, stop);
                
                foreach ( Tracks.FatPoint fatPoint in tmpFatPoints )
                {
                    if ( ! lstFatPoints.Contains(fatPoint) )
                    {
                        lstFatPoints.Add(fatPoint);
                    }
                }
            }

            return lstFatPoints.Count > 0;
        }

        private IEnumerable<VirtualTrackInfoBag> m_GetVirtualTrackInfo(int iUserID, DateTime dtStartTime, DateTime dtEndTime)
        {
            return DAO.GetVirtualTrackInfo(iUserID, dtStartTime, dtEndTime);
        }

        public IEnumerable<VirtualTrackInfoBag> GetVirtualTrackInfoByParent(int iTrackInfoID)
        {
            return DAO.GetVirtualTrackInfoByParent(iTrackInfoID);
        }
	}
}
