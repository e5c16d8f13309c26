using System.Web;
using Privitix.Web;
using WelmeRel.Directory.Service.json;

namespace WelmeRel.Directory.Service.json
{
    public class JsonDirectoryFacade : DirectoryFacade
    {
        protected override int GetSessionID
        {
            // Assumes a session cookie exists. Whether it is present and valid is checked by the
            // caller.
            get
            {
                // assume we have a session. It's up to the above layer to ensure we have a valid session
                return SessionCookie.Get(HttpContext.Current).SessionID;
            }
        }
    }
}
