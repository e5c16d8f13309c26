/*
 * Resolves the logged-in session for an operation, throwing InvalidOperationException when no
 * session exists or it belongs to another application.
 */
using System;
using Privitix.Directory;

namespace WelmeRel.Online.Scripting.WebServiceScript
{
    public class WebServiceScriptFacadeHelper
    {
        public static Session GetCurrentSession(int iApplicationID)
        {
            Session session = null;
            if (!Session.TryGetCurrentSession(out session))
                throw new InvalidOperationException("A user must login to execute the operation.");

            // Keeps a session opened for one application from running operations of another.
            if (session.ApplicationID != iApplicationID)
            {
                throw new InvalidOperationException("The application id does not match" + iApplicationID);
            }

            return session;
        }
    }
}
