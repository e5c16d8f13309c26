/*
 * Ties the facade to web requests by taking the session ID from the current HTTP context's session
 * cookie.
 */
using System.Web;
using Privitix.Web;
using Privitix.Directory.Security;

namespace WelmeRel.Tracks.Service.json
{
   public class JsonTracksFacade:TracksFacade
   {
        protected override int GetSessionID
        {
            get
            {
                SessionCookie sessionCookie = SessionCookie.Get(HttpContext.Current);
                return sessionCookie.SessionID;

            }
        }
    
    }
}
