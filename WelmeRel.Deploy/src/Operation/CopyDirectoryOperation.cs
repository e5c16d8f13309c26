/*
 * Replaces a destination directory with a copy of a source directory during a deployment. Execute
 * requires the SourceDirectoryPath and DestinationDirectoryPath parameters and stops early if the
 * source is missing. FS.ValidateSourceAndDestination then checks both paths against the
 * installation root, an existing destination goes through FS.RemoveFiles, and FS.CopyDirectory
 * does the copy. Failures surface as WelmeRelDeployException.
 */
namespace WelmeRel.Deploy.Operation
{
using Privitix.IO;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Privitix.Reflection;
    using WelmeRel.Online.Command;
    using WelmeRel.Online;
    using NLog;
    using Privitix.Configuration;

    #region CopyDirectoryOperation
    [Loadable]
    public class CopyDirectoryOperation : DeployOperation
    {
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Overwritten on every Execute call, so they hold the paths of the most recent run only.
        /// </summary>
        private string m_strSourceDirectoryPath = null;
        private string m_strDestinationDirectoryPath = null;


        public override string Name
        {
            get
            {
                return "CopyDirectory";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute CopyDirectory");
            base.ValidateParameterNotMissing(lstParameters, new string[] { "SourceDirectoryPath", "DestinationDirectoryPath" });
            // Get the source directory path and destination directory path.
            m_strSourceDirectoryPath = base.GetValue(lstParameters, "SourceDirectoryPath");
            m_strDestinationDirectoryPath = base.GetValue(lstParameters, "DestinationDirectoryPath");

            // Copy the source directory path to destination directory path.
            m_nlog.Info("Copying source directory {0} to destination directory {1}", m_strSourceDirectoryPath, m_strDestinationDirectoryPath);
            DirectoryInfo diSource = new DirectoryInfo(m_strSourceDirectoryPath);
            // This check sits outside the try block, so the exception keeps its "source does not
            // exist" key.
            if (!diSource.Exists)
            {
                m_nlog.Error("Source directory {0} does not exist.", m_strSourceDirectoryPath);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_COPY_DIRECTORY_SOURCE_DOES_NOT_EXIST + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "Source directory does not exist.");
            }

            try
            {
                bool bValidates = FS.ValidateSourceAndDestination(ServerConfiguration.InstallationRootAbsolutePath, m_strSourceDirectoryPath, m_strDestinationDirectoryPath);

                if (bValidates == true)
                {
                    DirectoryInfo diDestination = new DirectoryInfo(m_strDestinationDirectoryPath);
                    // Removal happens only when the destination already exists, and always before
                    // the copy starts.
                    if (diDestination.Exists)
                    {
                        FS.RemoveFiles(m_strDestinationDirectoryPath, true);
                    }
                    FS.CopyDirectory(m_strSourceDirectoryPath, m_strDestinationDirectoryPath, true);
                }
                else
                {
                    string sErrMsg = string.Format("Can not copy directory source path {0} to destination path {1}. Directories are not within the server installation path.", m_strSourceDirectoryPath, m_strDestinationDirectoryPath);
                    m_nlog.Error(sErrMsg);
                    throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_COPY_DIRECTORY_COPY_DOES_NOT_VALIDATE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + sErrMsg);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised in the try block is logged with its type and rethrown with
                // the general copy key and the original message.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                string sErrMsg = string.Format("Error while copying directory source path {0} to destination path {1}. Exception message: {2}.", m_strSourceDirectoryPath, m_strDestinationDirectoryPath, ex.Message);
                m_nlog.Error(sErrMsg);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_COPY_DIRECTORY_COPY + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + ex.Message);
            }

        }
    }
    #endregion
}
