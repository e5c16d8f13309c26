/*
 * Declares JSON-RPC entry points for submitting positions, identified by username and password, by
 * IMEI, or given as an RMC sentence string, plus the position and velocity structs used inside
 * serialized track points.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Privitix.Serialization;

namespace WelmeRel.WebService.Json {
    public class PositionReceiver : JsonServiceBase {

        [JsonRpcMethod("sendPwdAuthPos", Idempotent = true)]
        public void SendPwdAuthPos(string username, string pw, double longitude, double latitude, double altitude, double heading, double speed, string date, string time) {
        }

        [JsonRpcMethod("sendImeiAuthPos", Idempotent = true)]
        public void SendImeiAuthPos(string imei, double longitude, double latitude, double altitude, double heading, double speed, string date, string time) {
        }

        [JsonRpcMethod("sendRmcPos", Idempotent = true)]
        public void SendRmcPos(string imei, string rmc) {
        }
    }

    [Serialize(Name = "position")]
    public struct APIPosition {
        /// <summary>
        /// Coordinates keep 5 decimal places, so a longitude of 12.3456789 is written with five
        /// digits after the point.
        /// </summary>
        [Serialize(numDecimals = 5)]
        public double Longitude;
        [Serialize(numDecimals = 5)]
        public double Latitude;
        [Serialize(numDecimals = 1)]
        public double Altitude;
    }

    [Serialize(Name = "velocity")]
    public struct APIVelocity {
        /// <summary>
        /// Ground speed and heading are written with one decimal place, the same as altitude.
        /// </summary>
        [Serialize(numDecimals = 1)]
        public double GroundSpeed;
        [Serialize(numDecimals = 1)]
        public double Heading;
    }  
}
