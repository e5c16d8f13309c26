/*
 * Login view contract: it raises OnLogin and OnApplicationSelected, exposes the typed credentials
 * and chosen application, shows a choice list, and receives the application and session IDs after
 * login.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.MVP;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public interface ILoginView : IBaseView, IView
    {
        event EventHandler OnLogin;
        event EventHandler OnApplicationSelected;
        string Username { get; set; }
        string Password { get; set; }
        void ListApplications(IEnumerable<Application> applications);
        int SelectedApplication { get; }
        void PostLoginView(string strView, int iApplicationID, int iSessionID);
    }
}
