/*
 * Serves group, user and track data for a map client over JSON-RPC. Each service method is guarded
 * by the same group validator and passes straight through to static helpers in GpsTrackingBase.
 * The helpers load directory or track objects and wrap the result in a SerializationWrapper that
 * carries a root name, and for lists a converter that maps internal user bags or track points to
 * the API structs when the result is serialized. User listings never reach back more than 14 days,
 * and the track calls check visibility first and throw a plain Exception when it is denied.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Geo;
using Jayrock.JsonRpc;
using Privitix.Functional;
using Privitix.Web.Services.Security;
using Privitix.Directory;
using Privitix.Serialization;

namespace WelmeRel.WebService.Json {
    public class GpsTracking : JsonServiceBase {
        /// <summary>
        /// Every method in this class has the same validator settings, and each one has groupName
        /// and appId parameters that match the names listed here.
        /// </summary>
        [ServiceSecurity(ValidatorType = typeof(GroupReferrerLogValidator), ValidatorParameters = new object[] { "groupName", "appId", false })]
        [JsonRpcMethod("getUsersInGroup", Idempotent = true)]
        public SerializationWrapper GetUsersInGroup(int appId, string groupName) {
            return GpsTrackingBase.GetUsersInGroup(appId, groupName);
        }

        [ServiceSecurity(ValidatorType = typeof(GroupReferrerLogValidator), ValidatorParameters = new object[] { "groupName", "appId", false })]
        [JsonRpcMethod("getGroupInfo", Idempotent = true)]
        public Group GetGroupInfo(int appId, string groupName) {
            return GpsTrackingBase.GetGroupInfo(appId, groupName);
        }

        [JsonRpcMethod("getUpdatedUsersInGroup", Idempotent = true)]
        [ServiceSecurity(ValidatorType = typeof(GroupReferrerLogValidator), ValidatorParameters = new object[] { "groupName", "appId", false })]
        public SerializationWrapper GetUpdatedUsersInGroup(int appId, string groupName, DateTime sinceTime) {
            return GpsTrackingBase.GetUpdatedUsersInGroup(appId, groupName, sinceTime);
        }

        [JsonRpcMethod("getTracksByUser", Idempotent = true)]
        [ServiceSecurity(ValidatorType = typeof(GroupReferrerLogValidator), ValidatorParameters = new object[] { "groupName", "appId", false })]
        public SerializationWrapper GetTracksByUser(int appId, string groupName, string username) {
            return GpsTrackingBase.GetTracksByUser(appId, groupName, username);
        }

        [JsonRpcMethod("getTrackData", Idempotent = true)]
        [ServiceSecurity(ValidatorType = typeof(GroupReferrerLogValidator), ValidatorParameters = new object[] { "groupName", "appId", false })]
        public SerializationWrapper GetTrackData(int appId, string groupName, int trackId, DateTime start, DateTime stop) {
            return GpsTrackingBase.GetTrackData(appId, groupName, trackId, start, stop);
        }

        [JsonRpcMethod("getReferrerLogInfo", Idempotent = true)]
        [ServiceSecurity(ValidatorType = typeof(GroupReferrerLogValidator), ValidatorParameters = new object[] { "groupName", "appId", false })]
        public GroupReferrersLog GetReferrerLogInfo(int appId, string groupName) {
            return GpsTrackingBase.GetReferrerLogInfo(appId, groupName);
        }
    }

    /// <summary>
    /// Flattens a TrackPoint into position and velocity structs, whose field attributes cap the
    /// decimals written.
    /// </summary>
    [Privitix.Serialization.Serialize(Name = "trackPoint")]
    public struct APITrackPoint {
        [Serialize]
        public APIPosition Position;
        [Serialize]
        public APIVelocity Velocity;
        [Serialize]
        public DateTime utc;

        /// <summary>
        /// A struct constructor must assign every field, so both parts are built in locals and then
        /// assigned together with the timestamp.
        /// </summary>
        public APITrackPoint(TrackPoint tp) {
            APIPosition pos = new APIPosition();
            pos.Altitude = tp.Position.Altitude;
            pos.Latitude = tp.Position.Latitude;
            pos.Longitude = tp.Position.Longitude;

            APIVelocity vel = new APIVelocity();
            vel.GroundSpeed = tp.Velocity.GroundSpeed;
            vel.Heading = tp.Velocity.Heading;

            Position = pos;
            Velocity = vel;
            utc = tp.UTC;
        }
    }

    /// <summary>
    /// Serialized as "User": identity fields plus the user's track point, converted by
    /// APITrackPoint.
    /// </summary>
    [Serialize("User")]
    public struct APIGateUserStruct {
        [Serialize]
        public int Id;
        [Serialize]
        public string Username;
        [Serialize]
        public string Name;
        [Serialize]
        public string Description;
        [Serialize]
        public APITrackPoint TrackPoint;

        public APIGateUserStruct(GateUserBag guBag) {
            Id = guBag.Id;
            Username = guBag.Username;
            Name = guBag.Name;
            Description = guBag.Description;
            TrackPoint = new APITrackPoint(guBag.TrackPoint);
        }
    }

    /// <summary>
    /// Flat form of a track point used for track data, with the owning track's ID on every point.
    /// </summary>
    [Serialize]
    public struct APICompactTrackPoint {
        [Serialize]
        public double lat;
        [Serialize]
        public double lng;
        [Serialize]
        public double alt;
        [Serialize]
        public double speed;
        [Serialize]
        public double heading;
        [Serialize]
        public int trackId;
        [Serialize]
        public DateTime utc;

        public APICompactTrackPoint(TrackPoint tp) {
            lat = tp.Position.Latitude;
            lng = tp.Position.Longitude;
            alt = tp.Position.Altitude;
            speed = tp.Velocity.GroundSpeed;
            heading = tp.Velocity.Heading;
            utc = tp.UTC;
            // The constructor has no track ID to use, so -1 marks it unset; GetTrackData
            // overwrites it through an object initializer.
            trackId = -1;
        }
    }
    /// <summary>
    /// Stateless helpers; each call creates its own readers or loads its own objects.
    /// </summary>
    public static class GpsTrackingBase {
        public static SerializationWrapper GetUsersInGroup(int appId, string groupName) {
            GateUserReader gur = new GateUserReader();
            // The reader receives 0, int.MaxValue and a cutoff 14 days before the current UTC
            // time; its result must be an enumerable of GateUserBag, because the converter casts
            // it before mapping each bag to APIGateUserStruct.
            SerializationWrapper sWrap = new SerializationWrapper(
                gur.GetUsersByApplicationAndGroup(appId, groupName, 0, int.MaxValue, DateTime.UtcNow.AddDays(-14), true),
                delegate(object obj) {
                    return Privitix.View.Map<GateUserBag, APIGateUserStruct>((IEnumerable<GateUserBag>)obj,
                        delegate(GateUserBag gu) {
                            return new APIGateUserStruct(gu);
                        }
                    );
                },
                "users", null
            );
            return sWrap;
        }

        public static Group GetGroupInfo(int appId, string groupName) {
            Group group = new Group();
            // The group is returned as loaded, without any check of the result.
            group.LoadByNameAndApplication(groupName, appId);

                return group;
        }

        public static SerializationWrapper GetUpdatedUsersInGroup(int appId, string groupName, DateTime sinceTime) {
            // Start times older than 14 days are raised to that limit; a request from 30 days ago
            // becomes now minus 14 days. A time whose Kind is Unspecified is treated as local by
            // ToUniversalTime.
            if (sinceTime.ToUniversalTime().CompareTo(DateTime.UtcNow.AddDays(-14)) < 0) {
                sinceTime = DateTime.UtcNow.AddDays(-14);
            }
            GateUserSearch gs = new GateUserSearch();
            // At most 100000 users are fetched, counted from 0, changed since the UTC start time.
            gs.FetchGateUsersByGroupNameAndApplication(groupName, appId, 0, 100000, sinceTime.ToUniversalTime(), true);

            SerializationWrapper sWrap = new SerializationWrapper(gs.GateUserStructs,
                delegate(object obj) {
                    return Privitix.View.Map<GateUserBag, APIGateUserStruct>((IEnumerable<GateUserBag>)obj,
                        delegate(GateUserBag gu) {
                            return new APIGateUserStruct(gu);
                        }
                    );
                },
                "users", null)
                {
                    // The wrapper carries the search's own query timestamp together with the
                    // users.
                    QueryTimeStamp = gs.QueryUtcTimeStamp
                };

            return sWrap;
        }

        public static SerializationWrapper GetTracksByUser(int appId, string groupName, string username) {
            User user = new User();
            user.LoadByUsername(username);
            Group group = new Group();
            group.LoadByNameAndApplication(groupName, appId);
            // Track listing is refused unless the group allows this user's tracks to be seen; the
            // error names both the user and the group.
            if (!group.GetTrackVisibilityForUser(user)) {
                throw new Exception(string.Format("User: '{0}' does not allow public tracks in Group: '{1}'", user.Username, group.Name));
            }

            WelmeRel.Tracks.ITrackInfoReader tReader = WelmeRel.Online.Directory.TrackReaderFactory.GetTrackInfoReader(appId);
            // Covers every track the user has, from DateTime.MinValue to DateTime.MaxValue, and
            // adds no converter, so track info objects are serialized as returned and stamped with
            // the current UTC time.
            SerializationWrapper sWrapper = new SerializationWrapper(tReader.GetTrackInfoByUser(new int[] { user.ID }, DateTime.MinValue, DateTime.MaxValue), "tracks", DateTime.UtcNow);
            return sWrapper;
        }

        public static SerializationWrapper GetTrackData(int appId, string groupName, int trackId, DateTime start, DateTime stop) {
            var tinfo = new WelmeRel.Tracks.TrackInfo();
            tinfo.LoadByID(trackId);

            // Visibility is decided by the track itself for the named group and application,
            // before any point data is read.
            if (!tinfo.GetTrackVisibilityInGroup(groupName, appId)) {
                throw new Exception(string.Format("User has disabled tracks for Group: '{0}'", groupName));
            }

            // The data reader is chosen by the track owner's ID and the application.
            WelmeRel.Tracks.ITrackDataReader tReader = WelmeRel.Online.Directory.TrackReaderFactory.GetTrackDataReader(tinfo.OwnerID, appId);
            SerializationWrapper sWrapper = new SerializationWrapper(
                tReader.GetTrackDataByTrackInfoId(trackId, start.ToUniversalTime(),stop.ToUniversalTime(), true),
                delegate(object obj) {
                    return Privitix.View.Map<TrackPoint, APICompactTrackPoint>((IEnumerable<TrackPoint>)obj, 
                        tp => new APICompactTrackPoint(tp) {trackId = trackId});
                }, "trackPoints", DateTime.UtcNow);


            return sWrapper;
        }

        public static GroupReferrersLog GetReferrerLogInfo(int appId, string groupName){
            // Loads the group's referrer log by name and application ID and returns it without
            // further checks.
            GroupReferrersLog glog = new GroupReferrersLog();
            glog.LoadByGroupNameAndAppId(groupName, appId);
            return glog;
        }
    }
}
