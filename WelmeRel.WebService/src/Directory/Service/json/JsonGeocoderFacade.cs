using Privitix.Web;

using System.Web;

namespace WelmeRel.Directory.Service.json
{
    /// <summary>
    /// Provides a facade for the geocoder
    /// </summary>
    public class JsonGeocoderFacade : GeocoderFacade
    {
        /// <summary>
        /// Takes the session ID from the current request's session cookie.
        /// </summary>
        protected override int GetSessionID
        {
            get { return SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
    }
