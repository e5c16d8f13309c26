/*
 * Serves the page for creating or editing one event rule of an application, chosen by the appid
 * and eventId query parameters. CreateWebContext first authenticates the session cookie against
 * appid. Page_Load then checks the _EditEventRule privilege and registers the client context. On
 * the first load it checks that an existing rule belongs to that application before the embedded
 * EventRuleControl is initialised and filled. Page_PreRender restores the scroll position from the
 * ScrolledY hidden field.
 */
using static Privitix.Localization.Language;
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Geo.Geocoding;
using Privitix.Directory;
using WelmeRel.WebControls;
using WelmeRel.VehicleTracker.WebUI;
using Privitix.Directory.Security;
using Privitix.Web.UI;
using WelmeRel.VehicleTracker.WebUI.Admin.Master;
using Privitix.Web.Application;
using WelmeRel.Online.Event;

namespace WelmeRel.VehicleTracker.WebUI.Admin.Controls
{
    public class EventRuleForm : VehicleTrackerPage
    {
        protected HtmlInputHidden ScrolledY;
        protected WelmeRel.WebControls.EventRuleWindowControl EventRuleControl;

        /// <summary>
        /// Read from the query string on every access, with no caching. A missing appid ends the
        /// response with a plain-text error. A non-numeric appid makes int.Parse throw
        /// FormatException.
        /// </summary>
        private int m_iApplicationID
        {
            get
            {
                String appid = Request.QueryString["appid"];
                if (appid != null)
                {
                    return int.Parse(appid);
                }
                else
                {
                    // The appid parameter is missing
                    Response.Clear();
                    Response.Write("Error: The appid parameter is missing. Try to refresh the page in the browser.");
                    // In ASP.NET, Response.End normally aborts the request here, so the 0 below is
                    // only a formal return value.
                    Response.End();
                    return 0;
                }
            }
        }

        /// <summary>
        /// Authenticates before any context is built. Both the cookie's session id and appid must
        /// be positive; for example, session 0 or appid 0 raises SessionDoesNotExistException, with
        /// all three values in its message. The returned context is built from three null
        /// arguments.
        /// </summary>
        protected override Privitix.Web.Application.WebApplicationContext CreateWebContext()
        {
            var sessionCookie = Privitix.Web.SessionCookie.Get(System.Web.HttpContext.Current);

            // Uses an empty address when there is no current HTTP context.
            string strRequestAddress = System.Web.HttpContext.Current == null ? string.Empty : System.Web.HttpContext.Current.Request.UserHostAddress;
            int iSessionID = sessionCookie.SessionID;
            int iApplicationID = m_iApplicationID;
            if (iSessionID > 0 && iApplicationID > 0)
            {
                AuthenticationManager authenticationManager = new AuthenticationManager();
                authenticationManager.Authenticate(iSessionID, strRequestAddress, iApplicationID);
            }
            else
            {
                throw new Privitix.Directory.SessionDoesNotExistException(String.Format("Session not found. SessionID {0}, ApplicationID {1}, RequestAddress {2}", iSessionID, iApplicationID, strRequestAddress));
            }

            return new Privitix.Web.Application.WebApplicationContext(null, null, null);
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            // check if the user has the right to edit Event Rules
            if (!WebContext.Session.CheckApplicationPrivilege("_EditEventRule"))
            {
                // Users without the privilege are cut off here and never reach the rule loading
                // below.
                Response.Clear();
                Response.Write("Insufficient rights");
                Response.End();
            }
            AddClientContextScript();

            // The base Page_Load registers the client-side session-cookie check script.
            base.Page_Load(sender, e);
            if (!Page.IsPostBack)
			{
				// A missing or non-numeric eventId is treated as 0, so no existing rule is looked
				// up; for example, eventId=abc gives 0.
				try{
					// get id from the request and set it in control, and fetch data
					this.eventId = int.Parse(Request.QueryString["eventId"]);
				} catch(Exception) {
					this.eventId = 0;
				}

                // The rule is validated before the control fetches it, so an id belonging to
                // another application throws instead of being shown.
                if (this.eventId > 0)
                {
                    EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
                    EventExpressionEvaluator existingEvent = reader.GetById(this.eventId);
                    if (existingEvent == null)
                    {
                        throw new InvalidOperationException("Rule does not exists: " + this.eventId);
                    }

                    if (existingEvent.ApplicationID != m_iApplicationID)
                    {
                        throw new InvalidOperationException(String.Format("Rule ({0}) does not belong to application ({1})", this.eventId, m_iApplicationID));
                    }
                }

                // InitControl runs before FetchData; FetchData gets 0 when no valid eventId was
                // given.
                EventRuleControl.InitControl();
                EventRuleControl.FetchData(this.eventId); // retrive event information and fill data to contol
            }
        }

        protected void Page_PreRender(object sender, System.EventArgs e)
        {
            // get last scroll cordinates
            int top;
            // Only a numeric value registers the startup call; for example, 240 emits
            // getScrollTo(240), while an empty or invalid value registers nothing.
            if (Int32.TryParse(ScrolledY.Value,out top))
            {
                Page.ClientScript.RegisterStartupScript(Page.GetType(), "GetScrollTo", "getScrollTo(" + top + ");", true);
            }
        }

        /// <summary>
        /// Set only on non-postback loads, so it stays 0 during postbacks.
        /// </summary>
        private int eventId = 0;

        /// <summary>
        /// Casting the page's master throws InvalidCastException if the page uses another master
        /// type.
        /// </summary>
        AdministrationMaster m_masterPage
        {
            get
            {
                return (AdministrationMaster)this.Page.Master;
            }
        }

        /// <summary>
        /// The language module is taken from the administration master page.
        /// </summary>
        public Module Lang
        {
            get
            {
                return m_masterPage.Lang;
            }
        }
    }
}
