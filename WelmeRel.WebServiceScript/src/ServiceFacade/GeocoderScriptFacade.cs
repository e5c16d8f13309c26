/*
 * Adapts the geocoder facade for scripts: authentication goes through the current script session
 * for the application, and reading the session ID throws NotSupportedException.
 */
using System;
using WelmeRel.Online.Services.Geo;
using Privitix.Directory;
using WelmeRel.Online.Scripting.WebServiceScript;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    public class GeocoderScriptFacade : GeocoderFacade
    {
        public GeocoderScriptFacade() : base(0)
        { }

        protected override void DoAuthenticate(int iApplicationID)
        {
            WebServiceScriptFacadeHelper.GetCurrentSession(iApplicationID);
        }

        protected override int GetSessionID
        {
            get { throw new NotSupportedException(); }
        }
    }
}
