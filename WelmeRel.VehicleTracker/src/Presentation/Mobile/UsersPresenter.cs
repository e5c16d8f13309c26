/*
 * Lists the users of one view after checking that the session holds the "_ReadViews" privilege for
 * that view ID. View ID 0 lists every user of the application. Any other ID is matched against the
 * application's views, and an ID that is not found yields no users.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.MVP;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public class UsersPresenter : BasePresenter
    {
        private IUsersView m_view;
        
        public UsersPresenter(IUsersView view) : base(view)
        {
            m_view = view;
            m_view.OnInitView += new EventHandler(view_OnInitView);
        }

        private void view_OnInitView(object sender, EventArgs e)
        {

            if (!Context.Session.CheckApplicationPrivilege("_ReadViews", m_view.ViewID))
            {
                // Thrown from the event handler without a catch here, so handling is left to
                // whatever raises OnInitView.
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to browse this view");
            }            

            // The list is produced lazily, so the readers run only when the view enumerates it,
            // after the privilege check has passed.
            m_view.ListUsersInView(UserSource(m_view.ViewID));
        }


        protected override bool RequireAuthentication
        {
            get
            {
                return true;
            }
        }

        protected virtual IEnumerable<GateUserBag> UserSource(int iViewID)
        {
            
            if (iViewID == 0)
            {
                GateUserReader reader = new GateUserReader();
                foreach (GateUserBag user in reader.GetGateUserByApplication(Context.Application.ID))
                {
                    yield return user;
                }
            }
            else
            {
                ViewReader reader = new ViewReader();
                View? view = null;
                // Only views of the current application are searched, so an ID belonging to any
                // other application yields an empty list.
                foreach (View item in reader.GetByApplication(Context.Application.ID))
                {
                    if (item.ID == iViewID)
                    {
                        view = item;
                        break;
                    }
                }
                if (view.HasValue)
                {
                    GateUserReader userReader = new GateUserReader();
                    foreach (GateUserBag user in userReader.GetUsersByView(view.Value))
                    {
                        yield return user;
                    }
                }
            }

        }
    }
}
