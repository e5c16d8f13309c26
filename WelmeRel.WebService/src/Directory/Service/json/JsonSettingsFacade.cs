using Privitix.Directory;
using Privitix.Serialization;
using Privitix.Web;

using System.Web;

namespace WelmeRel.Directory.Service.json
{
    /// <summary>
    /// Provides a aceess and manipulator of the settings
    /// </summary>
    public class JsonSettingsFacade : SettingsFacade
    {
        /// <summary>
        /// Needs a current HTTP request, because the session ID comes from its session cookie.
        /// </summary>
        protected override int GetSessionID
        {
            get { return SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
    }
