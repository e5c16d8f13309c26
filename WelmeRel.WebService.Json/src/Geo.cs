/*
 * JSON-RPC calls that return the distance or bearing from the first latitude/longitude point to
 * the second; each builds two Position values, passing longitude before latitude, and leaves the
 * math to Position.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Privitix.Geo;

namespace WelmeRel.WebService.Json {
    public class Geo : JsonServiceBase {
        [JsonRpcMethod("getDistance", Idempotent = true)]
        public double GetDistance(double lat1, double lng1, double lat2, double lng2) {
            Position pos1 = new Position(lng1, lat1);
            Position pos2 = new Position(lng2, lat2);
            return pos1.Distance(pos2);
        }

        [JsonRpcMethod("getBearing", Idempotent = true)]
        public double DetBearing(double lat1, double lng1, double lat2, double lng2) {
            Position pos1 = new Position(lng1, lat1);
            Position pos2 = new Position(lng2, lat2);
            return pos1.Bearing(pos2);
        }
    }
}
