/*
 * Serves the tracks, trips, gate messages and fat points of users and tracks, and changes or
 * deletes track data and recorder settings, on behalf of the current session. Every public method
 * resolves the Session for the application id through GetSession. It then authorizes that session
 * against a user or track owner with TrackAuthorize, GateMessageAuthorize or
 * TrackRecorderAuthorize, and throws AuthorizationException on refusal before any track data is
 * returned or changed. Reads go through FatFreakReader or the readers from TrackReaderFactory.
 * Writes either update the loaded TrackInfo or build a command for the abstract SendCommand, whose
 * delivery a subclass supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea.Command;
using Privitix.Serialization;
using Privitix.Web.Services;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.Message.Security;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Tracks;
using WelmeRel.Tracks.Security;
using WelmeRel.Online.PostProcessing;
using Privitix.Nmea;
using WelmeRel.Online.Net;

using WelmeRel.Online;

namespace WelmeRel.Online.Services.Tracks
{
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
    public abstract class TracksFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Delivers a built command, with the subclass deciding the transport.
        /// SetLifeTrackRecorderFilters and DeleteTrackInfo call it only after authorization
        /// succeeds.
        /// </summary>
        protected abstract void SendCommand(FRCMD cmd);

        public List<TrackInfoBag> GetTracksByUsers(int iApplicationID, int[] arrUserIDs, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);
            // The flag starts false, so an empty arrUserIDs throws AuthorizationException instead
            // of reading nothing. The loop stops at the first user the session may not see, so
            // every id must pass.
            bool bAuthorized = false;
            foreach (int userID in arrUserIDs)
            {
                TrackAuthorize auth = new TrackAuthorize(userID, false);
                bAuthorized = auth.Authorize(session);
                if (!bAuthorized) break;
            }
            if (!bAuthorized) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            ITrackInfoReader reader = TrackReaderFactory.GetTrackInfoReader(session.UserID, iApplicationID);
            // Both dates are converted to UTC before the read, and the reader is built for the
            // caller's own user id and application.
            return new List<TrackInfoBag>(reader.GetTrackInfoByUser(arrUserIDs, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime()));
        }

        public List<Trip> GetTripsByUser(string strSessionID, int iApplicationID, int iUserID, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);
            TrackAuthorize auth = new TrackAuthorize(iUserID, false);
            if (!auth.Authorize(session)) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            FatFreakReader reader = new FatFreakReader();
            // dtStart and dtEnd are passed as given, without ToUniversalTime, and the last
            // argument is null.
            return new List<Trip>(reader.GetTrips(iUserID, dtStart, dtEnd, null));
        }

        // returns the TripInfoBags of the given users
        public List<TripInfoBag> GetSingleTripTracksByUsers(int iApplicationID, int[] arrUserIDs, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            List<TripInfoBag> trips = new List<TripInfoBag>();
            FatFreakReader reader = new FatFreakReader();
            // Each user is authorized just before that user's trips are read. An empty array
            // therefore returns an empty list, and a refused user throws, dropping any trips
            // already gathered.
            foreach (int iUserID in arrUserIDs)
            {

                TrackAuthorize auth = new TrackAuthorize(iUserID, false);
                if (!auth.Authorize(session))
                    throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

                trips.AddRange(reader.GetTripInfoBags(iUserID, dtStart, dtEnd, null));
            }
            return new List<TripInfoBag>(trips);
        }

        // returns the track data within the given time quantum, limited to the given index range
        public List<TrackPoint> GetTrackDataByTrackInfoId(int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoID);
            TrackAuthorize auth = new TrackAuthorize(info.OwnerID, false);
            if (!auth.Authorize(session)) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            // The indexes apply to the message sequence. Start 10 and stop 25 give
            // Skip(10).Take(15), which is items 10 to 24, so the stop index is exclusive. A
            // negative start counts as 0, and a stop at or below the start yields an empty list.
            int iSkip = Math.Max(0, iStartIndex);
            int iTake = iStopIndex - iSkip;

            FatFreakReader trackDataReader = new FatFreakReader();
            // Only the TrackPoint of each gate message is kept.
            return trackDataReader.GetGateMessageByTrackInfo(iTrackInfoID, dtStart, dtEnd, true).Skip(iSkip).Take(iTake).Select(gm => gm.TrackPoint).ToList();
        }

        public List<GateMessageSlim> GetSlimGateMessagesByTrackInfoId(int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoID);
            // Authorization here uses GateMessageAuthorize on the track owner rather than
            // TrackAuthorize.
            GateMessageAuthorize auth = new GateMessageAuthorize(info.OwnerID, false);
            if (!auth.Authorize(session)) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            DateTime dtUtcStart = dtStart.ToUniversalTime();
            DateTime dtUtcEnd = dtEnd.ToUniversalTime();

            IGateMessageReader gateMessageReader = TrackReaderFactory.GetGateMessageReader(session.UserID, iApplicationID);
            // The field scripts belong to the parent owner when ParentOwnerID is positive,
            // otherwise to the owner. For ParentOwnerID 0 and OwnerID 42, the scripts of user 42
            // are used.
            List<MessageFieldDictionaryScript> fieldScripts = FieldScriptEvaluator.GetFieldScriptsByUser(info.ParentOwnerID > 0 ? info.ParentOwnerID : info.OwnerID);

            // Only evaluate those fields the user has privileges to view
            fieldScripts.RemoveAll(expr => !session.CheckApplicationPrivilege("_ReadMessageFields", expr.OutMessageField.ID));

            // The read starts at DateTime.MinValue rather than dtUtcStart, so
            // EmulateMessageRecords receives every earlier message of the track up to dtUtcEnd.
            // The cut at the start follows only afterwards, before any script runs.
            List<GateMessage> messages = new List<GateMessage>(GateMessageReader.EmulateMessageRecords(gateMessageReader.GetGateMessageByTrackInfo(iTrackInfoID, DateTime.MinValue, dtUtcEnd, false), new Dictionary<int, GateMessageRecord>()));

            messages.RemoveAll(gm => gm.TrackPoint.UTC < dtUtcStart);   // cut parts before (we did not want to evaluate them)

            if (fieldScripts.Count > 0)
            {
                // Scripts run only when at least one survives the privilege filter above;
                // otherwise the messages pass on unchanged.
                messages = FieldScriptEvaluator.RunInParallel(messages, fieldScripts);
            }

            //now remove the fields that the requesting user has no rights to see.
            return new List<GateMessage>(GateMessageReader.FilterByMessageFieldPrivilege(session, messages)).ConvertAll(new Converter<GateMessage, GateMessageSlim>((p) => GateMessageSlim.ToSlim(p, iTrackInfoID)));
        }

        //Returns the fatpoints that exist in the given track in the given time quantum.
        public List<FatPoint> GetFatPoints(int iApplicationID, int iTrackInfoId, DateTime dtStart, DateTime dtEnd)
        {
            Session session = GetSession(iApplicationID);

            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoId);
            TrackAuthorize auth = new TrackAuthorize(info.OwnerID, false);
            if (!auth.Authorize(session)) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            FatFreakReader reader = new FatFreakReader();
            // Both bounds are converted to UTC before the fat points are read.
            return new List<FatPoint>(reader.GetFatPointsByTrackInfoAndTimeSpan(iTrackInfoId, dtStart.ToUniversalTime(), dtEnd.ToUniversalTime()));
        }

        public TrackRecorder GetLifeRecorderByUser(int iApplicationID, int iOwnerID)
        {
            TrackRecorderAuthorize auth = new TrackRecorderAuthorize(iOwnerID, false);
            // Reading the recorder authorizes with false as the second argument, while
            // SetLifeTrackRecorderFilters passes true for the same owner.
            if (!auth.Authorize(GetSession(iApplicationID))) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            GateUser user = new GateUser();
            user.LoadByID(iOwnerID);
            // The recorder comes from the owner's GateUser record, loaded by iOwnerID.
            return user.LifeTrackRecorder;
        }

        public void SetLifeTrackRecorderFilters(int iApplicationID, int iOwnerID,
            double dblTimeFilter,
            double dblDistanceFilter,
            double dblRestartInterval,
            double dblRestartIntervalOffset,
            double dblDirectionFilter,
            double dblDirectionThreshold,
            double dblSpeedFilter,
            double dblRestartTime,
            double dblRestartDistance,
            double dblSmsTimeFilter,
            bool bMotion
            )
        {
            TrackRecorderAuthorize auth = new TrackRecorderAuthorize(iOwnerID, true);
            if (!auth.Authorize(GetSession(iApplicationID))) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            // Every call adds all eleven settings, so each filter is sent even when unchanged.
            // Motion is sent as 1 for true and 0 for false.
            SetTrackRecorderCmdBuilder builder = new SetTrackRecorderCmdBuilder(iOwnerID);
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
            builder.NewSetting("Motion", bMotion == true ? 1 : 0);

            // The built command goes to the subclass's SendCommand, and no value comes back to the
            // caller.
            SendCommand(builder);
        }

        public void DeleteTrackInfo(int iApplicationID, int iTrackInfoID)
        {
            TrackInfo info = new TrackInfo();
            info.LoadByID(iTrackInfoID);
            TrackAuthorize auth = new TrackAuthorize(info.OwnerID, true);
            if (!auth.Authorize(GetSession(iApplicationID))) throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            // The track is marked deleted and saved rather than removed. This happens before any
            // device is disconnected, so the deletion stands even if disconnecting fails.
            info.Deleted = true;
            info.Update();

            // disconnect active devices.
            try
            {
                // Any exception from the device lookup or from a SendCommand call is swallowed.
                // After a failure the remaining devices are skipped, and the caller still sees
                // success.
                DeviceReader reader = new DeviceReader();
                // Devices are looked up by the track owner, so every device of that owner gets a
                // disconnect command, not only those tied to this track.
                foreach (DeviceBag bag in new List<DeviceBag>(reader.GetByOwnerID(info.OwnerID)))
                {
                    SendCommand(new DisconnectDeviceCmdBuilder(bag.ID));
                }
            }
            catch { }
        }
    }
}
