/*
 * Mobile summary page that lists the views with their online and offline counts, followed by the
 * current alarms. Page_Load creates a SummaryPresenter around the page, inserts the common header
 * and raises OnInitView on the first request. ListViews and ListAlarms bind the two repeaters, and
 * their ItemDataBound handlers turn each item into a link. A view links to users.aspx with its id
 * in "v", and an alarm links to map.aspx with its event id in "e"; both links carry the session
 * and application through BuildNavigateToURL. Directory and CallaVex errors redirect to the login
 * page with a message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.VehicleTracker.Presentation.Mobile;
using WelmeRel.Online.Event;
using WelmeRel.Online.Directory;
using WelmeRel.Online;
using Privitix.Directory;

namespace WelmeRel.VehicleTracker.WebUI.Mobile
{
    public class summary : BaseView, ISummaryView
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected PlaceHolder PlaceHolderNavigation;
        protected Repeater RepeaterViews;
        protected Label LabelNoAlarms;
        protected Repeater RepeaterEvents;

        #region IMapView Members

        public override event EventHandler OnInitView;

        protected override void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SummaryPresenter presenter = new SummaryPresenter(this);
                base.Page_Load(sender, e);

                // Initialize presenter when the view is loaded for the first time
                if (!Page.IsPostBack && OnInitView != null)
                {
                    OnInitView(this, EventArgs.Empty);
                }
            }
            catch (DirectoryException ex)
            {
                // "msg" carries the language key when present and the raw message otherwise.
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
                // Other exceptions are only logged, and the page renders as far as it got.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Error init summary view. Message = {0}", ex.Message);
            }
              
           #endregion IMapView Members
            
        }

        public override string Name
        {
            get
            {
                return "summary";
            }
        }

        protected override bool Updateable
        {
            get
            {
                return true;
            }
        }
       
        protected override System.Web.UI.Control NavigationPlaceHolder
        {
            get
            {
                return PlaceHolderNavigation;
            }
        }

        #region ISummaryView Members
        public void ListAlarms(IEnumerable<GateEvent> alarms)
        {
            // The alarms are copied into a list so that they can be counted and then bound. An
            // empty list shows LabelNoAlarms above an empty repeater.
            List<GateEvent> alarms_list = new List<GateEvent>(alarms);
            
            LabelNoAlarms.Visible = alarms_list.Count == 0;
            
            RepeaterEvents.DataSource = alarms_list;
            RepeaterEvents.DataBind();
        }

        public void ListViews(IEnumerable<SummaryView> views)
        {
            RepeaterViews.DataSource = views;
            RepeaterViews.DataBind();
        }
        #endregion ISummaryView Members

        #region Repeater

        protected void RepeaterViews_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Items whose template lacks aView, such as header or footer items, get null here and
            // are skipped.
            HyperLink aView = e.Item.FindControl("aView") as HyperLink;
            Label LabelOns = e.Item.FindControl("LabelOnline") as Label;
            Label LabelOffs = e.Item.FindControl("LabelOffline") as Label;
            
            if (aView != null)
            {
                SummaryView view = (SummaryView)e.Item.DataItem;

                Dictionary<string, string> qsParams = new Dictionary<string, string>();
                // users.aspx receives the view id as "v", next to the s and a parameters that
                // BuildNavigateToURL adds.
                qsParams.Add("v", view.View.ID.ToString());
                aView.NavigateUrl = BuildNavigateToURL("users.aspx", qsParams);
                aView.Text = HttpUtility.HtmlEncode(view.View.Name);
                LabelOns.Text = view.Online.ToString();
                LabelOffs.Text = view.Offline.ToString();
            }
        }
        
        protected void RepeaterEvents_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            HyperLink aEvent = e.Item.FindControl("aEvent") as HyperLink;
            
            if (aEvent != null)
            {
                GateEvent alarm = (GateEvent)e.Item.DataItem;

                // The link is only filled when the template did not already set a NavigateUrl.
                if (aEvent.NavigateUrl == string.Empty)
                {
                    Dictionary<string, string> qsParams = new Dictionary<string, string>();
                    qsParams.Add("e", alarm.EventId.ToString()); 
                    aEvent.NavigateUrl = BuildNavigateToURL("map.aspx", qsParams);
                    aEvent.Text = HttpUtility.HtmlEncode(alarm.Cause);
                }

                Label LabelUsername = e.Item.FindControl("LabelUsername") as Label;
                if (LabelUsername != null)
                {
                    LabelUsername.Text = HttpUtility.HtmlEncode(alarm.GateUserBag.Name);
                }

                Label labelAlarmTimeStamp = e.Item.FindControl("LabelAlarmTimeStamp") as Label;
                if (labelAlarmTimeStamp != null)
                {
                    // Times go through FormatDate, so alarms from the current UTC day show the
                    // time only.
                    labelAlarmTimeStamp.Text = FormatDate(alarm.TrackPoint.UTC);
                }
            }
        }
        #endregion
    }
}
