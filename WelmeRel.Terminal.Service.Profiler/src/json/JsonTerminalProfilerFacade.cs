using System.Web;
using Privitix.Directory;
using Privitix.Web;
using Privitix.Web.Services;
using WelmeRel.Terminal.Service.Profiler;

namespace WelmeRel.Terminal.Service.Profiler.json
{
    /// <summary>
    /// Concrete implementation of the terminal profiler facade for
    /// the JSON service.
    /// </summary>
    public class JsonTerminalProfilerFacade : TerminalProfilerFacade
    {
        /// <summary>
        /// Takes the session ID from the current HTTP request's session cookie, so it only works
        /// inside a live HttpContext.
        /// </summary>
        protected override int GetSessionID
        {
            get { return SessionCookie.Get(HttpContext.Current).SessionID; }
        }
    }
}
