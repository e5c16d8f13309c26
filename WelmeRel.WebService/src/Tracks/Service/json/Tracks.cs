/*
 * Exposes the track operations as JSON-RPC methods, each forwarding to a TracksFacade. That facade
 * is created on first use as a JsonTracksFacade and kept for the lifetime of this service object.
 * Methods that only read are marked idempotent; the two that send commands or change data are not.
 * Date conversion, rights checks and reader choice all happen in the facade, so these methods add
 * only argument mapping.
 */
using Privitix.Json.Rpc;
using System;
using Privitix.Serialization;

namespace WelmeRel.Tracks.Service.json
{
    public class Tracks: JsonServiceBase
    {
        /// <summary>
        /// Cached facade; it stays null until the TracksFacade property first runs.
        /// </summary>
        private WelmeRel.Tracks.Service.TracksFacade m_TracksFacade;

        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent=true)]
        public SerializationWrapper GetTracksByUsers(int appId, int[] arrUserIDs, DateTime dtStart, DateTime dtEnd, bool bIsTripMode)
        {
            // bIsTripMode picks the source. True returns trip bags from
            // GetSingleTripTracksByUsers; false returns track info from GetTracksByUsers. Both
            // wrap their result under "tracks".
            if (bIsTripMode)
                return this.TracksFacade.GetSingleTripTracksByUsers(appId, arrUserIDs, dtStart, dtEnd);
            else
                return this.TracksFacade.GetTracksByUsers(appId, arrUserIDs, dtStart, dtEnd);
        }

        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent = true)]
        public SerializationWrapper GetTripsByUser(int appId, int userId, DateTime dtStart, DateTime dtEnd)
        {           
            // Null is passed as the session ID argument, because the facade gets the session from
            // appId itself.
            return this.TracksFacade.GetTripsByUser(null, appId, userId, dtStart, dtEnd);
        }

        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent = true)]
        public SerializationWrapper GetTrackDataChunk(int appId, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex)
        {
            // Index range and dates pass through unchanged; the facade converts the dates to UTC.
            return TracksFacade.GetTrackDataByTrackInfoId(appId, iTrackInfoID, dtStart, dtEnd, iStartIndex, iStopIndex);
        }

        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent = true)]
        public SerializationWrapper GetSimplifiedTrackDataChunk(int appId, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex)
        {
            // Reads the same range as GetTrackDataChunk, but the facade thins the points to one
            // per Hilbert cell.
            return TracksFacade.GetSimplifiedTrackDataByTrackInfoId(appId, iTrackInfoID, dtStart, dtEnd, iStartIndex, iStopIndex);
        }

        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent=true)]
        public SerializationWrapper GetFatPoints(int appId, int iTrackInfoID, DateTime dtStart, DateTime dtEnd)
        {
            return TracksFacade.GetFatPoints(appId, iTrackInfoID, dtStart, dtEnd);
        }

        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent=true)]
        public WelmeRel.Tracks.TrackRecorder GetLifeRecorderByUser(int appId, int iOwnerID)
        {
            return TracksFacade.GetLifeRecorderByUser(appId, iOwnerID);
        }

        /// <summary>
        /// Not marked idempotent because it sends a command to the device; repeating it resends the
        /// same settings.
        /// </summary>
        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent = false)]
        public void SetLifeTrackRecorderFilters(int appId, int iOwnerID, double dblTimeFilter,
            double dblDistanceFilter, double dblRestartInterval, double dblRestartIntervalOffset,
            double dblDirectionFilter, double dblDirectionThreshold, double dblSpeedFilter,
            double dblRestartTime, double dblRestartDistance, double dblSmsTimeFilter, bool bMotion)
        {
            TracksFacade.SetLifeTrackRecorderFilters(appId, iOwnerID, dblTimeFilter, dblDistanceFilter, 
                dblRestartInterval, dblRestartIntervalOffset, dblDirectionFilter, dblDirectionThreshold, 
                dblSpeedFilter, dblRestartTime, dblRestartDistance, dblSmsTimeFilter, bMotion);
        }

        /// <summary>
        /// Not marked idempotent; repeating sets Deleted again and disconnects the owner's devices
        /// again.
        /// </summary>
        [Jayrock.JsonRpc.JsonRpcMethodAttribute(Idempotent = false)]
        public void DeleteTrack(int appId, int iTrackInfoID)
        {
            TracksFacade.DeleteTrackInfo(appId, iTrackInfoID);
        }


        

        /// <summary>
        /// Virtual so that a subclass can supply a different facade. By default a single
        /// JsonTracksFacade is created and reused.
        /// </summary>
        protected virtual WelmeRel.Tracks.Service.TracksFacade TracksFacade
        {
            get
            {
                if (m_TracksFacade == null)
                {
                    m_TracksFacade = new WelmeRel.Tracks.Service.json.JsonTracksFacade();
                }
                return m_TracksFacade;
            }
        }
    }
}
