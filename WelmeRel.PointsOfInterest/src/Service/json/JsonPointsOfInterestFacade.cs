using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;

using Privitix.Reflection;


using Privitix.Geo;

namespace WelmeRel.PointsOfInterest.Service.json
{
    /// <summary>
    /// Binds the shared facade to the current web request by reading the session from the caller's
    /// cookie.
    /// </summary>
    public class JsonPointsOfInterestFacade : PointsOfInterestFacade
    {
        /// <summary>
        /// The session comes from the cookie (GetSessionID), not from a constructor argument.
        /// </summary>
        public JsonPointsOfInterestFacade() : base(0)
        {
        }

        protected override int GetSessionID
        {
            // Read on every access, so each call is bound to whichever request is current, and it
            // depends on HttpContext.Current being set.
            get { return Privitix.Web.SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
}
