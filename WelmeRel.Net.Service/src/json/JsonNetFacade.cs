/*
 * Supplies the net facade with a session ID taken from the current HTTP request's session cookie.
 */
namespace WelmeRel.Net.Service.json
{
    using Privitix.Web;
    using WelmeRel.Online;
    using System.Web;

    public class JsonNetFacade : NetFacade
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
