/*
 * Stores a deploy package's server version through DeployPackageManager. The value comes from the
 * ServerVersion parameter when present, or otherwise from the package's config file. The file
 * route loads the stored package, resolves its config file path, parses it with
 * DeployPackageConfigParser and saves the parsed ServerVersionString. Any failure inside the try
 * is logged and rethrown as a WelmeRelDeployException with the server-version key and the original
 * message.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using System.IO;

namespace WelmeRel.Deploy.Operation
{
    [Privitix.Reflection.Loadable]
    public class SetDeployPackageServerVersionOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "SetDeployPackageServerVersion"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetDeployPackageServerVersion");

            // Parsed outside the try, so a missing or non-numeric DeployPackageID surfaces as the
            // raw parse exception and is not wrapped.
            int iDeployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));
            string strServerVersion = GetValue(lstParameters, "ServerVersion");

            try
            {        
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                
                // Only a null parameter falls back to the config file. An empty string is stored
                // as given.
                if (strServerVersion != null)
                {
                    // we have the server version set as a parameter
                    deployPackageManager.SetDeployPackageServerVersion(iDeployPackageID, strServerVersion);
                }
                else
                {
                    // read the version from the deploy package config file
                    DeployPackageBag aDeployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageID, false);

                    // check config file path
                    if (aDeployPackageBag.ConfigFilePath == null)
                    {
                        // Caught by the catch below, so this message ends up after the key
                        // separator of the wrapped exception.
                        throw new WelmeRelDeployException("Config file path was null for deploy package ID " + iDeployPackageID);
                    }

                    // Extract the full local path of the deploy package
                    // Is the path rooted?
                    string strFullLocalConfigFilePath = Path.IsPathRooted(aDeployPackageBag.ConfigFilePath) ? aDeployPackageBag.ConfigFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, aDeployPackageBag.ConfigFilePath);      

                    // The path is used unchanged when rooted. Otherwise a relative path such as
                    // "Packages\A\config.xml" is combined with InstallationRootAbsolutePath.
                    DeployPackageBag deployPackageConfigBag = DeployPackageConfigParser.ParseDeployPackage(strFullLocalConfigFilePath);
                    deployPackageManager.SetDeployPackageServerVersion(iDeployPackageID, deployPackageConfigBag.ServerVersionString);
                }                
            }
            catch(Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error(e.Message);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_DEPLOYPACKAGE_SERVERVERSION_SET_SERVER_VERSION
                     + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }
        #endregion
    }
}
