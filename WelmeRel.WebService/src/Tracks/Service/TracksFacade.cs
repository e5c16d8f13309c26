/*
 * Serves track, trip and recorder requests for one application. Each method checks the caller's
 * session against the owner of the requested data and throws AuthorizationException if the check
 * fails, before returning data or changing anything. Reads go through readers from
 * TrackReaderFactory, built for the caller's user ID, or through a FatFreakReader. Results are
 * wrapped in a SerializationWrapper under a fixed name such as "tracks" or "trackPoints". Methods
 * keyed by track info load the TrackInfo first, because the rights check needs its OwnerID.
 * Recorder settings and device disconnects are sent as NMEA commands to the server over a client
 * logged in with the system account.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Configuration;
using Privitix.Web.Services;
using WelmeRel.Tracks.Security;
using Privitix.Directory.Security;
using Privitix.Web;
using WelmeRel.Online.PostProcessing;
using Privitix.Geo.Index;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;


namespace WelmeRel.Tracks.Service
{
    /// <summary>
    /// Abstract, so callers work through a concrete subclass such as JsonTracksFacade.
    /// </summary>
    public abstract class TracksFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Rejects the whole request if the check fails for any one listed user, and the loop stops
        /// at the first failure. An empty array leaves bAuthorized false, so that request is
        /// rejected too.
        /// </summary>
        public SerializationWrapper GetTracksByUsers(int iApplicationID, int[] arrUserIDs, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            bool bAuthorized = false;
            TrackAuthorize authorize = null;

            foreach (int userId in arrUserIDs)
            {
                authorize = new TrackAuthorize(userId, false);                

                bAuthorized = authorize.Authorize(session);

                if (!bAuthorized)
                    break;
            }
            

            if (!bAuthorized)
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // The reader is built for the caller's user ID, not for the users being queried.
            ITrackInfoReader reader = TrackReaderFactory.GetTrackInfoReader(session.UserID, iApplicationID);

            // Needs to be converted to Utc
            // all dates are passed in DB as utc
            return new SerializationWrapper(
                reader.GetTrackInfoByUser(arrUserIDs, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime()),
                "tracks");
        }

        /// <summary>
        /// Checks rights on the single user, then reads that user's trips for the given dates as
        /// passed.
        /// </summary>
        public SerializationWrapper GetTripsByUser(String strSessionID, int iApplicationID, int iUserID, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            TrackAuthorize authorize = new TrackAuthorize(iUserID, false);

            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            FatFreakReader reader = new FatFreakReader();

            return new SerializationWrapper(
                reader.GetTrips(iUserID, dtStart, dtEnd, null),
                "trips");
        }

        /// <summary>
        /// Unlike GetTracksByUsers, rights are checked inside the loop. A failure for any user
        /// throws even after earlier users' trips were read, and nothing is returned. An empty
        /// array yields an empty "tracks" list rather than a rejection. Trip bags of all users are
        /// joined in array order.
        /// </summary>
        public SerializationWrapper GetSingleTripTracksByUsers(int iApplicationID, int[] arrUserIDs, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            List<TripInfoBag> tracks = new List<TripInfoBag>();

            FatFreakReader reader = new FatFreakReader();

            foreach (int userId in arrUserIDs)
            {
                TrackAuthorize authorize = new TrackAuthorize(userId, false);

                if (!authorize.Authorize(session))
                {
                    throw new AuthorizationException("You have insufficient rights to perform this operation",
                        AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }

                tracks.AddRange(reader.GetTripInfoBags(userId, dtStart, dtEnd, null));
            }           

            return new SerializationWrapper(tracks, "tracks");
        }

        /// <summary>
        /// Loads the TrackInfo so its OwnerID can be checked. It then reads the points between
        /// iStartIndex and iStopIndex within the period.
        /// </summary>
        public SerializationWrapper GetTrackDataByTrackInfoId(int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoID);

            TrackAuthorize authorize = new TrackAuthorize(info.OwnerID, false);

            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ITrackDataReader reader = TrackReaderFactory.GetTrackDataReader(session.UserID, iApplicationID);

            // Needs to be converted to Utc.
            // Everything is stored in DB as UTC
            return new SerializationWrapper(
                reader.GetTrackDataByTrackInfoId(iTrackInfoID, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime(), iStartIndex, iStopIndex, true),
                "trackPoints");
        }

        /// <summary>
        /// Returns the same points as GetTrackDataByTrackInfoId, thinned afterwards on the server
        /// side.
        /// </summary>
        public SerializationWrapper GetSimplifiedTrackDataByTrackInfoId(int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoID);

            TrackAuthorize authorize = new TrackAuthorize(info.OwnerID, false);

            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ITrackDataReader reader = TrackReaderFactory.GetTrackDataReader(session.UserID, iApplicationID);
            
            // Needs to be converted to Utc.
            // Everything is stored in DB as UTC
            var trackPoints = reader.GetTrackDataByTrackInfoId(iTrackInfoID, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime(), iStartIndex, iStopIndex, true);

            // simplify
            Dictionary<ulong, Privitix.Geo.TrackPoint> simplifiedPoints = new Dictionary<ulong, Privitix.Geo.TrackPoint>();
            // Thins the points to at most one per cell of the default 2D Hilbert index.
            HilbertIndex2D hilbertIndex = HilbertIndex2D.Default();

            foreach (var point in trackPoints)
            {
                // Points whose positions map to the same key overwrite each other, so the last one
                // read for a cell is kept. For example, with points A, B, C where A and C share a
                // cell, B and C are returned.
                simplifiedPoints[hilbertIndex.PositionToKey(point.Position)] = point;
            }

            return new SerializationWrapper(simplifiedPoints.Values, "trackPoints");
        }

        /// <summary>
        /// Fat points come from FatFreakReader rather than a factory reader. They are queried by
        /// track info and by the period converted to UTC.
        /// </summary>
        public SerializationWrapper GetFatPoints(int iApplicationID, int iTrackInfoId, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoId);

            TrackAuthorize authorize = new TrackAuthorize(info.OwnerID, false);

            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            FatFreakReader reader = new FatFreakReader();

            IEnumerable<FatPoint> fatPoints = reader.GetFatPointsByTrackInfoAndTimeSpan(iTrackInfoId, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime());

            return new SerializationWrapper(fatPoints, "fatPoints");
        }

        /// <summary>
        /// Checks recorder rights for the owner before loading the GateUser, then returns that
        /// user's LifeTrackRecorder as loaded.
        /// </summary>
        public TrackRecorder GetLifeRecorderByUser(int iApplicationID, int iOwnerID)
        {
            TrackRecorderAuthorize authorize = new TrackRecorderAuthorize(iOwnerID, false);

            if (!authorize.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            GateUser gateUser = new GateUser();
            gateUser.LoadByID(iOwnerID);

            return gateUser.LifeTrackRecorder;
        }

        /// <summary>
        /// Builds one SetTrackRecorder command for the owner with eleven named settings and sends
        /// it to the NMEA server. TrackRecorderAuthorize gets true here, where
        /// GetLifeRecorderByUser passes false.
        /// </summary>
        public void SetLifeTrackRecorderFilters(int iApplicationID, int iOwnerID, double dblTimeFilter, 
            double dblDistanceFilter, double dblRestartInterval, double dblRestartIntervalOffset, 
            double dblDirectionFilter, double dblDirectionThreshold, double dblSpeedFilter, 
            double dblRestartTime, double dblRestartDistance, double dblSmsTimeFilter, bool bMotion)
        {
            TrackRecorderAuthorize authorize = new TrackRecorderAuthorize(iOwnerID, true);

            if (!authorize.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // create command
            Privitix.Nmea.Command.SetTrackRecorderCmdBuilder builder = new Privitix.Nmea.Command.SetTrackRecorderCmdBuilder(iOwnerID);
            builder.NewSetting("TimeFilter", dblTimeFilter);
            builder.NewSetting("DistanceFilter", dblDistanceFilter);
            builder.NewSetting("RestartInterval", dblRestartInterval);
            builder.NewSetting("RestartIntervalOffset", dblRestartIntervalOffset);
            builder.NewSetting("DirectionFilter", dblDirectionFilter);
            builder.NewSetting("DirectionThreshold", dblDirectionThreshold);
            builder.NewSetting("SpeedFilter", dblSpeedFilter);
            builder.NewSetting("RestartTime", dblRestartTime);
            builder.NewSetting("RestartDistance", dblRestartDistance);
            builder.NewSetting("SmsTimeFilter", dblSmsTimeFilter);
            // Motion is sent as a number: true becomes 1 and false becomes 0.
            builder.NewSetting("Motion", bMotion ? 1 : 0);

            // send command through config client
            WelmeRel.Client.WelmeRelClientCmd nmeaClient = new WelmeRel.Client.WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
            // The connection uses the system account, so the server acts as the system user. The
            // caller's own rights were already checked above against the session.
            nmeaClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);

            Privitix.Nmea.Command.GenericCmd resp = nmeaClient.CmdToServer(builder);
                        
            nmeaClient.Disconnect();
        }

        /// <summary>
        /// Loads the track info first because its OwnerID drives the rights check, which passes
        /// true as the second argument.
        /// </summary>
        public void DeleteTrackInfo(int iApplicationID, int iTrackInfoID)
        {            
            TrackInfo trackInfo = new TrackInfo();
            trackInfo.LoadByID(iTrackInfoID);

            TrackAuthorize authorize = new TrackAuthorize(trackInfo.OwnerID, true);

            if (!authorize.Authorize(GetSession(iApplicationID)))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // Deletion only marks the record Deleted and saves it; the row itself stays.
            trackInfo.Deleted = true;
            trackInfo.Update();

            // disconnect device
            try
            {
                // Disconnecting runs after the update is saved. Any exception from connecting or
                // sending is caught and ignored, so the delete still returns normally.
                WelmeRel.Client.WelmeRelClientCmd nmeaClient = new WelmeRel.Client.WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                nmeaClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);

                // Every device owned by the track's owner is disconnected. The reader's results
                // are copied into a new List before any command is sent.
                foreach (DeviceBag bag in new List<DeviceBag>(new DeviceReader().GetByOwnerID(trackInfo.OwnerID)))
                {
                    nmeaClient.CmdToServer(new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder(bag.ID));
                }

                nmeaClient.Disconnect();
            }
            catch { }
        }

        /// <summary>
        /// Performs the same check and reader call, with the same arguments, as
        /// GetTrackDataByTrackInfoId.
        /// </summary>
        public SerializationWrapper GetSingleTripTrackDataByTrackInfoIdAndPeriod(int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoID);

            TrackAuthorize authorize = new TrackAuthorize(info.OwnerID, false);

            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            ITrackDataReader reader = TrackReaderFactory.GetTrackDataReader(session.UserID, iApplicationID);

            // Needs to be converted to Utc.
            // Everything is stored in DB as UTC
            return new SerializationWrapper(
                reader.GetTrackDataByTrackInfoId(iTrackInfoID, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime(), iStartIndex, iStopIndex, true),
                "trackPoints");
        }
    }
}
