/*
 * Builds a static map for one user, one alarm event, or both. At construction it picks a map
 * builder from the application's settings, falling back to Google. On OnInitView it looks up the
 * user and event by ID, adds markers to that shared builder, shows their details, and asks the
 * view to render it. The builder is chosen after the base constructor has set Context, so the
 * setting is read for the authenticated application.
 */
using System;
using Privitix.MVP;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using Privitix.Web.Map;
using Privitix.Web.Map.Google;
using Privitix.Directory;
using NLog;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public class MapPresenter : BasePresenter
    {
        private string m_strKey = null;
        private IMapView m_view;
        private IStaticMapBuilder m_mapBuilder;
        private Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        public MapPresenter(IMapView view) : base(view)
        {
            // Called before m_view is assigned here; GetMapProvider uses only Context and
            // settings, not m_view.
            m_mapBuilder = GetMapProvider();
            m_view = view;
            m_view.OnInitView +=new EventHandler(view_OnInitView);
        }

        private void view_OnInitView(object sender, EventArgs e)
        {
            
            // The user and event sections are independent. With both IDs set, both sets of markers
            // go onto the same builder before a single render.
            if (m_view.UserID > 0)
            {
                GateUserBag? user = GetUser(m_view.UserID);
                if (user.HasValue)
                {
                    m_view.AddUserMarker(user.Value, m_mapBuilder);
                    m_view.DisplayUserInfo(user.Value);
                }
            }

            if (m_view.EventID > 0)
            {
                GateEvent? alarm = GetEvent(m_view.EventID);
                if (alarm.HasValue)
                {
                    GateUserBag? user = GetUser(alarm.Value.UserId);
                    // The freshly loaded user is preferred for the marker, with the bag carried by
                    // the alarm as the fallback. The info panel always uses the alarm's bag.
                    m_view.AddUserMarker(user.HasValue ? user.Value : alarm.Value.GateUserBag, m_mapBuilder);
                    m_view.AddAlarmMarker(alarm.Value, m_mapBuilder);
                    m_view.DisplayUserInfo(alarm.Value.GateUserBag);
                    m_view.DisplayAlarmInfo(alarm.Value);
                }
            }
            
            // Runs even when neither ID resolves, so an empty map is still rendered.
            RenderMap();
        }

        protected virtual IStaticMapBuilder GetMapProvider()
        {
            // Fallback to Google
            IStaticMapBuilder mb = new GoogleStaticMapBuilder();

            try
            {   
                // Any failure here, including a missing context, is caught below and leaves the
                // Google builder in place.
                ApplicationSettings settings = SettingsManager.GetApplicationSettings(Context.Application.ID);
                string strMapProviderName = settings.GetValue("VT_MOBILE_MAP_PROVIDER_TYPE_NAME") as string;
                
                if (!string.IsNullOrEmpty(strMapProviderName))
                {
                    
                    Privitix.Reflection.TypeCollection types = new Privitix.Reflection.TypeCollection();
                    types.LoadByBaseType(typeof(StaticMapBuilder));
                    foreach (Privitix.Reflection.LoadableType t in types)
                    {
                        // Each candidate type is instantiated just to compare its Name; the first
                        // match wins and ends the loop.
                        StaticMapBuilder dummy = Privitix.Reflection.TypeManager.Load(t) as StaticMapBuilder;
                        if (dummy != null && dummy.Name == strMapProviderName)
                        {
                            mb = dummy;
                            break;
                        }
                    }
                }
                else
                {
                    // An empty setting is filled with the fallback builder's name and saved, so
                    // later calls read it back and search by that name.
                    settings.SetValue("VT_MOBILE_MAP_PROVIDER_TYPE_NAME", mb.Name);
                    settings.Update();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not load map provider. Fallback to Google", ex.Message);
            }

            return mb;
        }

        protected override bool RequireAuthentication
        {
            get
            {
                return true;
            }
        }


        

        /// <summary>
        /// Gets the google key.
        /// </summary>
        /// <value>The google key.</value>
        protected virtual string GoogleKey
        {
            get
            {
                if (m_strKey == null)
                {
                    // A missing setting is cached as an empty string, so the site settings are
                    // read at most once per presenter.
                    m_strKey = SettingsManager.GetSiteSettings().GetValue("gmapkey") as string;
                    if (m_strKey == null)
                    {
                        m_strKey = string.Empty;
                    }
                }
                return m_strKey;
            }
        }


        protected virtual void RenderMap()
        {
            m_view.RenderMap(m_mapBuilder);
        }


        protected virtual GateUserBag? GetUser(int iUserID)
        {
            GateUserBag? ret = null;
            GateUserReader reader = new GateUserReader();
            // Only the first returned user is taken; an empty result leaves null.
            foreach (GateUserBag user in reader.GetUsersByIDs(new int[] { iUserID }, 0, -1))
            {
                ret = user;
                break;
            }
            return ret;
        }

        protected virtual GateEvent? GetEvent(long lEventID)
        {
            GateEvent? ret = null;
            GateEventReader reader = new GateEventReader();
            foreach (GateEvent bag in reader.GetGateEventByIDs(new long[] { lEventID }, 0, -1))
            {
                ret = bag;
                break;
            }
            return ret;
        }
    }
}
