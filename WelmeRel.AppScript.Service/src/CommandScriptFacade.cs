/*
 * A command facade for scripts that authenticates through the web service script session helper
 * instead of a session id. Reading GetSessionID is therefore unsupported and throws.
 */
using System;
using WelmeRel.Directory.Service;
using WelmeRel.Directory;
using WelmeRel.Online.Scripting.WebServiceScript;

namespace WelmeRel.AppScript.Service
{
    public class CommandScriptFacade : CommandFacade
    {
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
