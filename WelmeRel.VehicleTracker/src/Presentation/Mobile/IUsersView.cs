/*
 * Users view contract that names the view to browse and receives the users found in it.
 */
using System.Collections.Generic;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.MVP;


namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public interface IUsersView : IBaseView, IView
    {   
        void ListUsersInView(IEnumerable<GateUserBag> users);
        int ViewID { get;}
        
    }
}
