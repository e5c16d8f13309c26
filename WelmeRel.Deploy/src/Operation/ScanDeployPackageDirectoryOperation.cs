/*
 * Scans the directory named by the ScanDirectoryPath parameter for deploy packages by handing it
 * to DeployPackageManager.ScanFolder. A missing directory is logged as an error and the step
 * returns normally. A failure during the scan is logged and rethrown as a WelmeRelDeployException
 * that carries the predefined language key, the separator and the formatted message.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using System.IO;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.ObjectEvent;

namespace WelmeRel.Deploy.Operation
{
    [Loadable]
    public class ScanDeployPackageDirectoryOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "ScanDeployPackageDirectory"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ScanDeployPackageDirectory");

            ValidateParameterNotMissing(lstParameters, new string [] { "ScanDirectoryPath" });

            string strScanDirectoryPath = GetValue(lstParameters, "ScanDirectoryPath");
           
            DirectoryInfo directoryInfo = new DirectoryInfo(strScanDirectoryPath);
            // The existence check sits outside the try, so a nonexistent path never reaches
            // ScanFolder and does not make the operation fail.
            if (directoryInfo.Exists)
            {
                try
                {
                    DeployPackageManager deployPackageManager = new DeployPackageManager();
                    deployPackageManager.ScanFolder(strScanDirectoryPath);
                }
                catch(Exception e)
                {
                    // A null exception message is replaced with an empty string. This formatted
                    // text, not only e.Message, becomes the detail after the key separator.
                    string strMsg = string.Format("Error while scanning directory path '{0}'. Exception message: {1}", strScanDirectoryPath, e.Message == null ? "" : e.Message);
                    m_nlog.ErrorException(strMsg, e);
                    throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_DEPLOYPACKAGE_DIRECTORY_SCAN_DEPLOYPACKAGE
                        + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strMsg);
                }
            }
            else
            {
                m_nlog.Error("The directory path {0} to scan for deploy packages did not exist. Skipping scan.", strScanDirectoryPath);
            }
        }
        #endregion
    }
}
