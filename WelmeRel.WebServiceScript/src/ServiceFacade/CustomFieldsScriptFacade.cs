/*
 * Adapts the custom fields facade for scripts: authentication looks up the current script session
 * for the application, and the session-ID property throws NotSupportedException.
 */
using System;
using Privitix.Directory;
using WelmeRel.CustomFields.Web.Service;
using WelmeRel.Online.Scripting.WebServiceScript;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    public class CustomFieldsScriptFacade : CustomFieldsFacade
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
