/*
 * Deploy operation named FailAlways whose Execute logs one info line and then throws a
 * DeployOperationException on every run, so any step that uses it fails.
 */
using System.Collections.Generic;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// FailAlwaysOperation class.
    /// </summary>
    [Privitix.Reflection.Loadable]
    public class FailAlwaysOperation : DeployOperation
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                return "FailAlways";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute FailAlways");
            // The message is built like those of the other operations: a language key, the key
            // separator, then plain text.
            throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_WELMERELDEPLOYEXCEPTION_UNKNOWN + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "This operation will always fail and is designed for testing purposes.");
        }
    }
}
