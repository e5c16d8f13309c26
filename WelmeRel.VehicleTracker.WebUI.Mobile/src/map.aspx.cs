/*
 * Mobile map page that shows a static map of a user's tracked position or an alarm, together with
 * zoom links, location details and a link to close the alarm. Page_Load builds a MapPresenter
 * around the page and raises OnInitView on the first request. When "ca" holds an alarm id, it also
 * raises OnCloseAlarm. The marker methods grow m_BoundsOverlays, which RenderMap uses to fit the
 * zoom when no "z" is given, so RenderMap only sees bounds from markers added before it. The
 * generated links reuse the current query string, changing only z, c, ca, u or e.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Online.Event;
using WelmeRel.VehicleTracker.Presentation.Mobile;
using System.Globalization;
using WelmeRel.Online;
using Privitix.Directory;
using Privitix.Geo;

namespace WelmeRel.VehicleTracker.WebUI.Mobile
{
    public class map : BaseView, IMapView
    {
        /// <summary>
        /// Box around all markers added so far; it stays null until the first marker.
        /// </summary>
        private BoundingBox m_BoundsOverlays = null;
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Zoom used when neither "z" nor marker bounds are available. The width and height are the
        /// map image size in pixels.
        /// </summary>
        int iInitialZoom = 12;
        int iMapWidth = 240;
        int iMapHeight = 160;

        protected PlaceHolder PlaceHolderNavigation;
        protected System.Web.UI.WebControls.Image ImageMap;
        protected HyperLink aZoomIn;
        protected HyperLink aZoomOut;
        protected Label LabelName;
        protected Label LabelPositionAge;
        protected HyperLink aZoomToUser;
        protected Label LabelUserLocation;
        protected PlaceHolder PlaceHolderAlarm;
        protected Label LabelAlarmName;
        protected Label LabelAlarmTime;
        protected HyperLink aZoomToAlarm;
        protected Label LabelAlarmAddress;
        protected HyperLink aCloseAlarm;

        #region IMapView Members

        public override event EventHandler OnInitView;

        public event IDEventHandler OnCloseAlarm;
 
        protected override void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The presenter is created with this page before base.Page_Load runs and before
                // the events below are raised.
                MapPresenter presenter = new MapPresenter(this);

                base.Page_Load(sender, e);

                // Initialize presenter when the view is loaded for the first time
                if (!IsPostBack && OnInitView != null)
                {
                    OnInitView(this, EventArgs.Empty);
                }

                // "ca" is the alarm id written into the close link by DisplayAlarmInfo.
                // OnCloseAlarm is raised on every load that carries it, postbacks included.
                if (!string.IsNullOrEmpty(Request.QueryString["ca"]) && OnCloseAlarm != null)
                {
                    int iCloseAlarmID = Convert.ToInt32(Request.QueryString["ca"]);
                    OnCloseAlarm(this, iCloseAlarmID);
                }
            }
            catch(DirectoryException ex)
            {
                // Directory and CallaVex errors send the user to the login page with "msg", which
                // holds the language key when set and the exception message otherwise.
                Dictionary<string, string> qsParam = new Dictionary<string, string>();
                qsParam.Add("msg", ex.LanguageKey == null ? ex.Message : ex.LanguageKey);
                ChangeView("login", qsParam);
            }
            catch(CallaVexException ex)
            {
                Dictionary<string, string> qsParam = new Dictionary<string, string>();
                qsParam.Add("msg", ex.LanguageKey == null ? ex.Message : ex.LanguageKey);
                ChangeView("login", qsParam);
            }
            catch(Exception ex)
            {
                // Other errors are only logged, and the page renders with whatever was set before
                // the failure.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error init summary view. Message = {0}", ex.Message);
            }
        }
        protected override bool Updateable
        {
            get
            {
                return true;
            }
        }
        protected override string BackPage
        {
            get
            {
                // With a view id "v" in the query, the back link targets users.aspx; otherwise it
                // targets summary.aspx. The current query goes along in both cases.
                return string.IsNullOrEmpty(Request.QueryString["v"]) ? "summary.aspx" : "users.aspx" ;
            }
        }
        protected override System.Web.UI.Control NavigationPlaceHolder
        {
            get
            {
                return PlaceHolderNavigation;
            }
        }

        public long EventID
        {
            get
            {
                // A missing "e" or "u" converts to 0.
                return Convert.ToInt64(Request.QueryString["e"]);
            }
        }

        public int UserID
        {
            get
            {
                return Convert.ToInt32(Request.QueryString["u"]);
            }
        }

        public override string Name
        {
            get
            {
                return "map";
            }
        }

        public void RenderMap(Privitix.Web.Map.IStaticMapBuilder mb)
        {
            int iZoom = iInitialZoom;

            // An explicit "z" wins. Otherwise the zoom is fitted to the marker bounds and stepped
            // one level out unless it is already 0. Example: a fit of 14 renders at 13, with zoom
            // links to 14 and 12.
            if (Request.QueryString["z"] != null)
            {
                iZoom = Convert.ToInt32(Request.QueryString["z"]);
            }
            else if (m_BoundsOverlays != null && m_BoundsOverlays.ValidBox)
            {
                iZoom = mb.GetZoom(m_BoundsOverlays, iMapWidth, iMapHeight);

                iZoom = (iZoom == 0) ? iZoom : iZoom - 1;
            }

            // Make sure that the zoom factors are always within limits
            int iZoomIn = (iZoom + 1 > 21) ? 21 : iZoom + 1;
            int iZoomOut = (iZoom - 1 < 0) ? 0 : iZoom - 1;
            
            mb.SetZoom(iZoom);
            mb.SetSize(iMapWidth, iMapHeight);
            // "c" holds two invariant-culture numbers separated by a comma. The longitude comes
            // first, as written by DisplayUserInfo and DisplayAlarmInfo, and both are passed to
            // Position in that order.
            if (!string.IsNullOrEmpty(Request.QueryString["c"]))
            {
                string[] cs = Request.QueryString["c"].Split(',');
                mb.SetCenter(new Position(Double.Parse(cs[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo), Double.Parse(cs[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo)));
            }
         
           ImageMap.ImageUrl = mb.ToUrl();

           string strFilename = VirtualPathUtility.GetFileName(Request.Path);
           // The zoom links keep the current query with only z replaced and drop "ca", so
           // following them does not raise OnCloseAlarm again.
           aZoomIn.NavigateUrl = strFilename + RemoveQuerystringParameter(AddQuerystringParam(Request.Url.Query, "z", iZoomIn.ToString()), "ca"); 
           aZoomOut.NavigateUrl = strFilename + RemoveQuerystringParameter(AddQuerystringParam(Request.Url.Query, "z", iZoomOut.ToString()), "ca");
        }


        #endregion IMapView Members

        #region IMapView Members

        public void AddAlarmMarker(GateEvent alarm, Privitix.Web.Map.IStaticMapBuilder mb)
        {
            // The alarm position joins the bounds that RenderMap fits when no "z" is given.
            ExtendBounds(alarm.TrackPoint.Position);
            m_BoundsOverlays = m_BoundsOverlays.Expand(alarm.TrackPoint.Position, DateTime.UtcNow);
            mb.AddMarker(alarm.TrackPoint.Position, "A", "FF5054");
        }

        public void AddUserMarker(WelmeRel.Online.Directory.GateUserBag user, Privitix.Web.Map.IStaticMapBuilder mb)
        {
            ExtendBounds(user.TrackPoint.Position);
            mb.AddMarker(user.TrackPoint.Position, "V", "45A8DD");
        }

        public void DisplayUserInfo(WelmeRel.Online.Directory.GateUserBag user)
        {
            // Builds a center value such as "12.500000,45.250000" (longitude, latitude, six
            // decimals) for the zoom-to-user link; RenderMap reads it back from "c".
            string strNewQueryString = string.Format(NumberFormatInfo.InvariantInfo, "{0:N6},{1:N6}", user.TrackPoint.Position.Longitude, user.TrackPoint.Position.Latitude);

            string strFilename = VirtualPathUtility.GetFileName(Request.Path);
            aZoomToUser.NavigateUrl = strFilename + RemoveQuerystringParameter(AddQuerystringParam(Request.Url.Query, "c", strNewQueryString), "ca");

            string strAddress;
            // The location label keeps its previous text when reverse geocoding fails.
            if (Address(user.TrackPoint.Position, out strAddress))
            {
                LabelUserLocation.Text = HttpUtility.HtmlEncode(strAddress);
            }

            LabelName.Text = HttpUtility.HtmlEncode(user.Name);
            LabelPositionAge.Text = FormatDate(user.TrackPoint.UTC);
        }

        public void DisplayAlarmInfo(GateEvent alarm)
        {
            string strNewQueryString = string.Format(NumberFormatInfo.InvariantInfo, "{0:N6},{1:N6}", alarm.TrackPoint.Position.Longitude, alarm.TrackPoint.Position.Latitude);
            string strFilename = VirtualPathUtility.GetFileName(Request.Path);
            aZoomToAlarm.NavigateUrl = strFilename + RemoveQuerystringParameter(AddQuerystringParam(Request.Url.Query, "c", strNewQueryString), "ca");

            LabelAlarmTime.Text = FormatDate(alarm.TrackPoint.UTC);
            LabelAlarmName.Text = HttpUtility.HtmlEncode(alarm.Cause);
            
            string strAddress;
            if (Address(alarm.TrackPoint.Position, out strAddress))
            {
                LabelAlarmAddress.Text = HttpUtility.HtmlEncode(strAddress);
            }
            
            // The close link sets ca to the alarm id and u to its user, and drops e. The next load
            // then raises OnCloseAlarm and carries the user id in place of the event id.
            string strCloseAlarmQs = AddQuerystringParam(Request.Url.Query, "ca", alarm.EventId.ToString());
            strCloseAlarmQs = AddQuerystringParam(strCloseAlarmQs, "u", alarm.UserId.ToString());
            strCloseAlarmQs = RemoveQuerystringParameter(strCloseAlarmQs, "e");

            // The URL is only a query string, so it resolves against the current page.
            aCloseAlarm.NavigateUrl = strCloseAlarmQs;
            PlaceHolderAlarm.Visible = true;
        }

        protected virtual void ExtendBounds(Position pos)
        {
            // The first marker starts a box; each later marker expands it.
            if (m_BoundsOverlays == null)
            {
                m_BoundsOverlays = new BoundingBox(pos, DateTime.UtcNow);
            }
            else
            {
                m_BoundsOverlays = m_BoundsOverlays.Expand(pos, DateTime.UtcNow);
            }
        }
        #endregion
    }
}
