/*
 * Stores install notes for a deploy package, either taken from the InstallNotes parameter or, when
 * that parameter yields null, re-read from the package's own config file. Failures inside the try
 * are logged and rethrown as a DeployOperationException carrying a language key and the original
 * message.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;
using System.IO;
using Privitix.Configuration;

namespace WelmeRel.Deploy.Operation
{
    [Loadable]
    public class SetInstallNotesOperation : DeployOperation
    {
        public override string Name { get { return "SetInstallNotes"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetInstallNotes");
            string strInstallNotes = GetValue(lstParameters, "InstallNotes");
            // Parsed outside the try, so a missing or non-numeric DeployPackageID fails without
            // being logged or wrapped here.
            int iDeployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));
            try
            {
                DeployPackageManager manager = new DeployPackageManager();
                if (strInstallNotes != null)
                {
                    manager.SetDeployPackageInstallNotes(iDeployPackageID, strInstallNotes);
                }
                else
                {
                    // Fallback path: the stored package record supplies the config file location,
                    // and the parser's InstallNotes value is saved, so the file must be readable
                    // at this point.
                    DeployPackageBag originalBag = manager.GetDeployPackage(iDeployPackageID, false);
                    if (originalBag.ConfigFilePath == null)
                    {
                        throw new WelmeRelDeployException("Config file path was null for deploy package ID " + iDeployPackageID);
                    }

                    // A relative stored path is resolved against the installation root, while a
                    // rooted path is used as is.
                    string strConfigFileAbsolutePath = (Path.IsPathRooted(originalBag.ConfigFilePath)) ? originalBag.ConfigFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, originalBag.ConfigFilePath);
                    DeployPackageBag parsedBag = DeployPackageConfigParser.ParseDeployPackage(strConfigFileAbsolutePath);
                    manager.SetDeployPackageInstallNotes(iDeployPackageID, parsedBag.InstallNotes);
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strError = String.Format("Error setting deploy package ID {0} install notes to {1}. Message:{2}", iDeployPackageID, strInstallNotes, e.Message);
                m_nlog.Error(strError);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_INSTALLSTATUS + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }

        #endregion
    }
}
