/*
 * Contract every mobile view meets for BasePresenter: the credentials it reads to find a session,
 * the event by which the view asks for the presenter's application context, and the calls that
 * show errors or switch views.
 */
using System;
using System.Collections.Generic;
using Privitix.MVP;

namespace WelmeRel.VehicleTracker.Presentation.Mobile
{
    public delegate Privitix.ApplicationContext RequestContextHandler(object sender, EventArgs e);

    public delegate void IDEventHandler(object sender, int iID);

    public interface IBaseView : IView
    {
        event RequestContextHandler OnRequestContext;
        event EventHandler OnInitView;
        string AuthenticationHash { get; }
        int SessionID { get; }
        int ApplicationID { get; }
        string SessionIdentifier { get; }
        string Name { get; }
        string LocalizationResourcePath { get; }
        void DisplayError(string strError);
        void ChangeView(string strName, Dictionary<string, string> param);
    }
}
