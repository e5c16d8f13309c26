/*
 * Holds a longitude and latitude copied from a geo Position. It hands them out as a dictionary
 * keyed "lat" and "lng", the form the shape views nest in geofence dictionaries.
 */
using Privitix.Geo;
using WelmeRel.Online.Geofence;
using System.Collections.Generic;


namespace WelmeRel.Online.Directory.ViewBags
{
    public class PositionView
    {
        public PositionView(Position pos)
        {
            Longitude = pos.Longitude;
            Latitude = pos.Latitude;
        }

        public PositionView()
        {
        }

        public double Longitude { get;set;}
        public double Latitude { get;set;}

        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["lat"] = Latitude;
            result["lng"] = Longitude;
            return result;
        }
    }

}
