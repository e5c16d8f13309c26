using Privitix.Web;

using System.Web;

namespace WelmeRel.Directory.Service.json
{
    /// <summary>
    /// Provides methods used to access and manipulate events
    /// </summary>
    public class JsonEventFacade : EventFacade
    {
        /// <summary>
        /// The session ID comes from the current HTTP request's session cookie.
        /// </summary>
        protected override int GetSessionID
        {
            get { return SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
    }
