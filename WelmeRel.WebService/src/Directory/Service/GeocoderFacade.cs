/*
 * Looks up the geocoder set up for an application and hands it forward or reverse geocoding
 * requests. It throws a GeocodingException when no geocoder is set up. Both methods run the same
 * steps: get the session from GateFacade, build a new GeocoderFactory, look up the geocoder by
 * application ID, then delegate.
 */
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Geo.Geocoding;
using Privitix.Web.Services;
using Privitix.Configuration;
using NLog;

namespace WelmeRel.Directory.Service
{
  public abstract class GeocoderFacade : GateFacade
  {
    /// <summary>
    /// Static, so one logger serves every instance and subclass.
    /// </summary>
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    
    
    public ReverseGeocodeResult ReverseGeocode(int iApplicationID, List<Privitix.Geo.Position> lstPositions)
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      ReverseGeocodeResult result;
      // A fresh factory on each call, so no lookup state is kept between requests.
      GeocoderFactory factory = new GeocoderFactory();
      Geocoder geocoder = factory.GetGeocoderByApplicationId(iApplicationID);
      if(geocoder != null)
      {
        result = geocoder.ReverseGeocode(lstPositions);
      }
      else
      { 
        // A missing geocoder reaches the caller as an exception, never as a null result.
        m_nlog.Info("No geocoder found for application id " + iApplicationID);
        throw new GeocodingException("No geocoder found for application id " + iApplicationID);
      }
      return result;
    }

    public GeocodeResult Geocode(int iApplicationID, string strGeocodeQuery)
    {
      Privitix.Directory.Session session = GetSession( iApplicationID );
      GeocodeResult result;
      GeocoderFactory factory = new GeocoderFactory();
      Geocoder geocoder = factory.GetGeocoderByApplicationId(iApplicationID);
      if(geocoder != null)
      {
        result = geocoder.Geocode(strGeocodeQuery);
      }
      else
      { 
        m_nlog.Info("No geocoder found for application id " + iApplicationID);
        throw new GeocodingException("No geocoder found for application id " + iApplicationID);
      }
      return result;
    }
  }
}
