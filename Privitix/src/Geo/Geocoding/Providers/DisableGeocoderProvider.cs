/*
 * Geocoder provider that does no geocoding: both lookups return the default result, and installing
 * it saves a geocoder named Disable that uses it.
 */
using System.Collections.Generic;
using Privitix.Reflection;

namespace Privitix.Geo.Geocoding.Providers
{
    [Loadable(
        Description="Disable Geocoder",
        Installable=true )]
    public class DisableGeocoderProvider : GeocoderProvider
    {
        public override GeocodeResult Geocode(string strQuery)
        {
            return default(GeocodeResult);
        }

        public override ReverseGeocodeResult ReverseGeocode(List<Position> positions)
        {
            return default(ReverseGeocodeResult);
        }

        public override string Name
        {
            get
            {
                return "Disable";
            }
        }

        /// <summary>
        /// After the base install, a geocoder record named Disable is saved with this provider
        /// added to its provider list.
        /// </summary>
        public override void Install(LoadableType loadableType)
        {
            base.Install(loadableType);

            GeocoderWriter gw = new GeocoderWriter();
            gw.Name = "Disable";
            gw.Providers.Add(this);
            gw.Update();
        }
    }
}
