/*
 * Abstract base for mobile pages. Subclasses supply ApplicationContext, and WebContext passes it
 * through. OnInit sets the response content type to text/html before the base init runs.
 * OnSessionException logs only the exception message and returns false, and subclasses may
 * override it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Principal;
using NLog;

namespace Privitix.Web.UI.Mobile
{
    public abstract class Page : System.Web.UI.Page, IPageBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #region implement by children pages
        public abstract ApplicationContext ApplicationContext { get; }
        #endregion

        #region Overrides

        protected override void OnInit(EventArgs e)
        {
            // Set before base.OnInit so the content type is in place before the page's Init
            // handlers run.
            HttpContext.Current.Response.ContentType = "text/html";
            base.OnInit(e);
        }
        #endregion

        #region IPageBase implementation

        #region Events

        #region public virtual bool OnSessionException(Exception ex)
        /// <summary>
        /// Returns false after logging; an override can return a different answer.
        /// </summary>
        public virtual bool OnSessionException(Exception ex)
        {
            m_nlog.Error("Session Exception: {0}", ex.Message);
            return false;
        }
        #endregion

        #endregion

        #endregion

        #region public ApplicationContext WebContext 
        public ApplicationContext WebContext
        {
            get
            {
                return this.ApplicationContext;
            }
        }
        #endregion

    }
}
