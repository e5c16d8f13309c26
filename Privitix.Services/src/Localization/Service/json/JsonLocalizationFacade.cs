/*
 * Binds the localization facade to HTTP by taking the session ID from the current request's
 * session cookie.
 */
using System.Web;

using Privitix.Web;

namespace Privitix.Localization.Service.json
{
    public class JsonLocalizationFacade : LocalizationFacade
    {
        protected override int GetSessionID
        {
            get { return SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
}
