using System;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Adds no members; it exists so callers can catch operation failures apart from other
    /// WelmeRelDeployException cases.
    /// </summary>
    public class DeployOperationException : WelmeRelDeployException
    {
        public DeployOperationException(string strMessage) : base(strMessage)
        {
        }

        public DeployOperationException(string strMessage, bool bSetLangKey) : base(strMessage, bSetLangKey)
        {
        }

        public DeployOperationException(string strMessage, Exception exInner) : base(strMessage, exInner)
        {
        }

        public DeployOperationException(string strMessage, string strLanguageKey) : base(strMessage, strLanguageKey)
        {
        }

    }
}
