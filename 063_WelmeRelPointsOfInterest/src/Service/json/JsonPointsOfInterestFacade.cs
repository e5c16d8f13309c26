using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;

using Privitix.Reflection;


using Privitix.Geo;
using GeoImport = Privitix.Garmin.Import;

namespace WelmeRel.PointsOfInterest.Service.json
{
    /// <summary>
    /// Binds the shared facade to the current web request by reading the session from the caller's
    /// cookie.
    /// </summary>
    public class JsonPointsOfInterestFacade : PointsOfInterestFacade
    {
        protected override int GetSessionID
        {
            // Read on every access, so each call is bound to whichever request is current, and it
            // depends on HttpContext.Current being set.
            get { return Privitix.Web.SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
}
