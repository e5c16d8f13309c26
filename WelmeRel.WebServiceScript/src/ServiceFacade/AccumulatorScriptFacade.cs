/*
 * Adapts the accumulator facade for script use by authenticating through the current script
 * session of the application instead of a session ID.
 */
using System;
using WelmeRel.Online.Services.Directory;
using Privitix.Directory;
using WelmeRel.Online.Scripting.WebServiceScript;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    public class AccumulatorScriptFacade : AccumulatorFacade
    {
        #region ctor
        public AccumulatorScriptFacade() : base(0)
        { 
        }
        #endregion

        protected override void DoAuthenticate(int iApplicationID)
        {
            WebServiceScriptFacadeHelper.GetCurrentSession(iApplicationID);
        }

        protected override int GetSessionID
        {
            // Any base path that reads the session ID fails here.
            get { throw new NotSupportedException(); }
        }
    }
}
