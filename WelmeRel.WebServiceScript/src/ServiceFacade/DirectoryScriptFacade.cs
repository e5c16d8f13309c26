/*
 * Adapts the directory facade for web service scripts, authenticating by looking up the current
 * script session for the given application ID.
 */
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.Scripting.WebServiceScript;
using System.Web;
using WelmeRel.Online.Services.Directory;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    public class DirectoryScriptFacade : DirectoryFacade
    {
        public DirectoryScriptFacade()
            : base(0)
        { 
        }

        #region implemented abstract members of SubscriberFacade

        protected override void DoAuthenticate(int iApplicationID)
        {
            // The returned session is not stored; authentication rests on this call alone.
            WebServiceScriptFacadeHelper.GetCurrentSession(iApplicationID);
        }

        #endregion
    }
}
