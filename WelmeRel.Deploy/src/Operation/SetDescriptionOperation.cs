/*
 * Stores a deploy package's description through DeployPackageManager. The text comes from the
 * Description parameter or, when that is absent, from the package's config file. The file route
 * loads the stored package, resolves its config path against the installation root when relative,
 * parses the file and saves the parsed Description. Unlike the version operations, failures are
 * rethrown as a DeployOperationException, and the logged message names both the package ID and the
 * description.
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
    public class SetDescriptionOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "SetDescription"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetDescription");

            string strDescription = GetValue(lstParameters, "Description");
            // Parsed outside the try, so a missing or non-numeric DeployPackageID is not wrapped
            // with the description key.
            int iDeployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));

            try
            {        
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                
                // Only null selects the config-file route. An empty description parameter is
                // stored as an empty description.
                if (strDescription != null)
                {
                    // we have the description set as a parameter
                    deployPackageManager.SetDeployPackageDescription(iDeployPackageID, strDescription);
                }
                else
                {
                    // read the description from the deploy package config file
                    DeployPackageBag aDeployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageID, false);

                    // check config file path
                    if (aDeployPackageBag.ConfigFilePath == null)
                    {
                        // Thrown inside the try, so the catch below logs it and rewraps it with
                        // the description key.
                        throw new WelmeRelDeployException("Config file path was null for deploy package ID " + iDeployPackageID);
                    }

                    // Extract the full local path of the deploy package
                    // Is the path rooted?
                    string strFullLocalConfigFilePath = Path.IsPathRooted(aDeployPackageBag.ConfigFilePath) ? aDeployPackageBag.ConfigFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, aDeployPackageBag.ConfigFilePath);      

                    // A rooted config path is parsed as stored. A relative one such as
                    // "Packages\A\config.xml" is resolved under InstallationRootAbsolutePath
                    // first.
                    DeployPackageBag deployPackageConfigBag = DeployPackageConfigParser.ParseDeployPackage(strFullLocalConfigFilePath);
                    deployPackageManager.SetDeployPackageDescription(iDeployPackageID, deployPackageConfigBag.Description);
                }                
            }
            catch(Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                // On the config-file route strDescription is null, so the description part of this
                // logged text is empty.
                string strMsg = string.Format("Error setting deploy package ID {0} description to {1}. Message:{2}", iDeployPackageID, strDescription , e.Message);
                m_nlog.Error(strMsg);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_DESCRIPTION + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }
        #endregion
    }
}
