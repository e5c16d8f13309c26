namespace Privitix.Web.UI
{
    using System;
    using System.Web.UI;
    using Application;

    /// <summary>
    /// Gives pages access to the web context and to session error handling.
    /// </summary>
    public interface IPageBase
    {
        ApplicationContext WebContext { get; }

        /// <summary>
        /// Used when we catch SessionException so that we can redirect to the proper page.
        /// </summary>
        bool OnSessionException(Exception ex);
    }
}
