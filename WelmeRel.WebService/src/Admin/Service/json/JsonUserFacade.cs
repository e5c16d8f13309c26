/*
 * Binds UserFacade to the web request by taking its session ID from the current HTTP context's
 * session cookie.
 */
using Privitix.Json.Rpc;
using Privitix.Web;
using System.Web;
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.json
{
    public class JsonUserFacade : UserFacade
    {
        protected override int GetSessionID
        {
            get
            {
                return SessionCookie.Get(HttpContext.Current).SessionID;
            }
        }
    }
}
