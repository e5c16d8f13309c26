/*
 * Adds a new server version record, allowed only when the requested version is strictly higher
 * than the highest version already stored. The current version is computed by loading every stored
 * version and taking the maximum, and an empty store stops the operation. Parsing and both checks
 * run before the try, so their errors are not wrapped with the error key.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix.Reflection;
using Version = System.Version;
using ServerVersion = Privitix.Install.DB.ServerVersion;
using ServerVersionCollection = Privitix.Install.DB.ServerVersionCollection;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Sets the server version.
    /// Example
    /// SetServerVersion ServerVersion="1.2.3.4"
    /// </summary>
    [Loadable]
    public class SetServerVersionOperation : DeployOperation
    {
        public override string Name { get { return "SetServerVersion"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetServerVersion");
            this.ValidateParameterNotMissing(lstParameters, new string[] { "ServerVersion" });
            string strServerVersion = GetValue(lstParameters, "ServerVersion");

            Version newVersion = new Version(strServerVersion);
            Version currentVersion = GetCurrentServerVersion();
            if (currentVersion == null)
            {
                throw new DeployOperationException(String.Format("Could not find existing server version"));
            }
            if (newVersion <= currentVersion)
            {
                throw new DeployOperationException(String.Format("Can not add version {0}: Version was same or lower than the current version {1}", strServerVersion, "3.0.0.2583"));
            }

            try
            {
                ServerVersion newServerVersion = new ServerVersion(strServerVersion);
                ServerVersionCollection versionCollection = new ServerVersionCollection();
                versionCollection.AddVersion(newServerVersion);
                versionCollection.Update();

                m_nlog.Info("Server version {0} was added.", strServerVersion);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strError = String.Format("Error adding server version {0}. Message:{1}", strServerVersion, e.Message);
                m_nlog.Error(strError);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_SERVER_VERSION + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }

        private Version GetCurrentServerVersion()
        {
            Version currentServerVersion = null;
            ServerVersionCollection versions = new ServerVersionCollection();
            versions.LoadAll();
            List<ServerVersion> lstVersion = new List<ServerVersion>(versions.Versions);
            foreach (ServerVersion version in lstVersion)
            {
                if (currentServerVersion == null || new Version(version.Version) > currentServerVersion)
                {
                    currentServerVersion = new Version(version.Version);
                }
            }
            return currentServerVersion;
        }

        #endregion
    }
}
