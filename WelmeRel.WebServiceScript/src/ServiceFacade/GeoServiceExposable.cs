/*
 * Exposes reverse geocoding to scripts as the geo object, forwarding one coordinate pair to the
 * geocoder facade with this instance's application ID.
 */
using System.Collections.Generic;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Scripting.WebServiceScript;
using Jint;
using Jint.Native;
using WelmeRel.WebServiceScript.ServiceFacade;
using NLog;
using Privitix.Geo;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    [TopEditorObject("geo")]
    [EditorDescription("Contains all geometry related functions")]
    public class GeoServiceExposable : WebServiceScriptExposable
    {
        private GeocoderScriptFacade m_geoFacade = new GeocoderScriptFacade();

        public GeoServiceExposable(int iApplicationID, IGlobal global) :
            base(iApplicationID, global)
        {
            
        }

        public LocationExposable reverseGeocode(double lat, double lng)
        {
            List<Position> listPositions = new List<Position>();
            // Position takes longitude first, so the arguments are swapped relative to the
            // method's lat, lng order.
            listPositions.Add(new Position(lng, lat));            
            Privitix.Geo.Geocoding.ReverseGeocodeResult result = m_geoFacade.ReverseGeocode(ApplicationID, listPositions);
            // Only a result with exactly one location is returned; a null list, no locations or
            // several locations all yield null.
            if (result.Locations != null && result.Locations.Count == 1)
                return new LocationExposable(result.Locations[0]);
            return null;
        }
    }
}
