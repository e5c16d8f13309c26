/*
 * Command facade that reads its session ID from the session cookie of the current HTTP request.
 */
using System.Web;
using Privitix.Web;
using WelmeRel.Directory.Service.json;

namespace WelmeRel.Directory.Service.json
{
    public class JsonCommandFacade : CommandFacade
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
