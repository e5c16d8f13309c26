using System;
using Jayrock.JsonRpc;
using WelmeRel.Online.Net.Http.Rpc;
using Privitix.Serialization;
using WelmeRel.Tracks;
using Privitix.Reflection;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Direct;
using Privitix.Nmea;
using Privitix.DAO;

namespace WelmeRel.Online.Services.Tracks.Rpc
{    
    /// <summary>
    /// Facade used by the remote tracks service
    /// </summary>
    public class TracksRpcFacade : TracksFacade
    {
        /// <summary>
        /// The session ID comes in as long and is cast to int, so values above int range lose their
        /// high bits.
        /// </summary>
        private int _iSessionID;

        public TracksRpcFacade(long iSessionID)
        {
            _iSessionID = (int)iSessionID;
        }

        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        protected override void SendCommand(FRCMD cmd)
        {
            // Commands run in-process through WelmeRelClientDirect rather than over a network link.
            WelmeRelClientDirect.Execute(cmd);
        }
    }
    /// <summary>
    /// Service that supports retrieving and deleting tracks
    /// </summary>
    [Loadable(Description = "Tracks RPC Service")]
    [MigratedService]
    public class TracksService : RpcHandler
    {
        private TracksFacade _TracksFacade;

        /// <summary>
        /// Get all track data 
        /// </summary>
        /// <param name="bIsTripMode">true => to return a set of trips, false => return set of tracks</param>
        /// <returns>a wrapped array of tracks (with nested arrays)</returns>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTracksByUsers(int appId, int[] arrUserIDs, DateTime dtStart, DateTime dtEnd, bool bIsTripMode)
        {
            // Both branches wrap the result under the key "tracks", so clients read one field name
            // whether they get trips or tracks.
            return bIsTripMode ?
                new SerializationWrapper(TracksFacade.GetSingleTripTracksByUsers(appId, arrUserIDs, dtStart, dtEnd), "tracks") :
                new SerializationWrapper(TracksFacade.GetTracksByUsers(appId, arrUserIDs, dtStart, dtEnd), "tracks");
        }


        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSlimGateMessagesByTrackInfoId(int appId, int iTrackInfoID, DateTime dtStart, DateTime dtEnd)
        {
            return new SerializationWrapper(TracksFacade.GetSlimGateMessagesByTrackInfoId(appId, iTrackInfoID, dtStart, dtEnd), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetFatPoints(int appId, int iTrackInfoID, DateTime dtStart, DateTime dtEnd)
        {
            return new SerializationWrapper(TracksFacade.GetFatPoints(appId, iTrackInfoID, dtStart, dtEnd), "fatPoints");
        }


        //Marks the TrackInfo as deleted and disconnects the owner's devices.
        [JsonRpcMethod(Idempotent = true)]
        public void DeleteTrack(int appId, int iTrackInfoID)
        {
            TracksFacade.DeleteTrackInfo(appId, iTrackInfoID);
        }

        #region BaseRPCService Members

        public override string Namespace
        {
            get
            {
                return "Tracks";
            }
        }

        #endregion

        /// <summary>
        /// The facade is created on first use with this handler's SessionID and then kept, so it
        /// keeps the session seen on that first access.
        /// </summary>
        private TracksFacade TracksFacade
        {
            get
            {
                if (_TracksFacade == null)
                {
                    _TracksFacade = new TracksRpcFacade(SessionID);
                }
                return _TracksFacade;
            }
        }
    }
}
