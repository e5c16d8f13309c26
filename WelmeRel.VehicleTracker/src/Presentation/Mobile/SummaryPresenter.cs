/*
 * Produces the mobile summary. For each view the session may read, it counts the application's
 * users in that view as online or offline and passes the rows to the view, along with an alarm
 * list. When no view is readable, one synthetic row covers every user of the application.
 * SummaryView is the immutable row holding a view and its two counts.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using Privitix.MVP;
using Privitix.Directory.Security;
using Privitix.Directory;
using System.Collections;
using Privitix.DAO;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public struct SummaryView
    {
        int m_iOfflineUsers;
        int m_iOnlineUsers;
        View m_View;

        public SummaryView(View view, int iOnline, int iOffline)
        {
            m_View = view;
            m_iOfflineUsers = iOffline;
            m_iOnlineUsers = iOnline;
        }

        public View View
        {
            get
            {
                return m_View;
            }
        }

        public int Online
        {
            get
            {
                return m_iOnlineUsers;
            }
        }

        public int Offline
        {
            get
            {
                return m_iOfflineUsers;
            }
        }
    }

    public class SummaryPresenter : BasePresenter
    {
        ISummaryView m_view;

        
        


        public SummaryPresenter( IBaseView view) : base(view)
        {
            m_view = (ISummaryView)view;
            m_view.OnInitView +=new EventHandler(view_OnInitView);
        }

        private void view_OnInitView(object sender, EventArgs e)
        {
            // The rows come from an iterator, so the user counting runs only when the view
            // enumerates them.
            m_view.ListViews(UsersInViewSource);
            m_view.ListAlarms(EventSource);
        }


        protected override bool RequireAuthentication
        {
            get
            {
                return true;
            }
        }

        
        protected virtual IEnumerable<GateEvent> EventSource
        {
            get
            {
                // Always a new empty list, so the view receives no alarms.
                return new List<GateEvent>();
            } 
        }

        protected virtual IEnumerable<SummaryView> UsersInViewSource
        {
            get
            {
                // The application's views are filtered through AuthorizedReader with the
                // "_ReadViews" privilege for the current session before any counting.
                List<View> views = new List<View>(new AuthorizedReader<View>().Read(new ViewReader().GetByApplication(Context.Application.ID), Context.Session, "_ReadViews"));

                GateUserReader userReader = new GateUserReader();
                if (views.Count == 0)
                {
                    
                    int iOnline = 0;
                    int iOffline = 0;
                    foreach (GateUserBag user in userReader.GetGateUserByApplication(Context.Application.ID))
                    {
                        // A user counts as online when the status returned for 600 has the Sending
                        // or the Connected flag set. Any other status, for example one with
                        // neither flag, counts as offline.
                        if ((user.GetStatus(600) & (GateUserNetStatus.Sending | GateUserNetStatus.Connected)) != 0)
                        {
                            iOnline++;
                        }
                        else
                        {
                            iOffline++;
                        }
                    }
                    // The synthetic row has ID 0 and a localized name; UsersPresenter treats view
                    // ID 0 as every user of the application.
                    yield return new SummaryView(new View(0, Context.Locale.Lang["VehicleTracker"].Server["MOBILE_SUMMARY_NO_VIEWS"], null, -1, new List<int>(), false, 0), iOnline, iOffline);
                }
                else
                {
                    foreach (View view in views)
                    {
                        int iOnline = 0;
                        int iOffline = 0;
                        foreach (GateUserBag user in userReader.GetUsersByView(view))
                        {
                            if ((user.GetStatus(600) & (GateUserNetStatus.Sending | GateUserNetStatus.Connected)) != 0)
                            {
                                iOnline++;
                            }
                            else
                            {
                                iOffline++;
                            }
                        }
                        yield return new SummaryView(view, iOnline, iOffline);
                    }
                }
            }
        }

        
    }
}
