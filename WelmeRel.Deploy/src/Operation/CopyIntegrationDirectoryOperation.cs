namespace WelmeRel.Deploy.Operation
{
using Privitix.IO;
    using System.Collections.Generic;
    using Privitix.Reflection;
    using WelmeRel.Online.Command;
    using WelmeRel.Online;
    using NLog;
    using Privitix.Configuration;

    #region CopyIntegrationDirectoryOperation
    /// <summary>
    /// Copies a directory.
    /// </summary>
    [Loadable]
    public class CopyIntegrationDirectoryOperation : CopyDirectoryOperation
    {
        /// <summary>
        /// Hides the base class's private logger so that log entries carry this class name.
        /// </summary>
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        public override string Name
        {
            get
            {
                return "CopyIntegrationDirectory";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute CopyIntegrationsDirectory");
            base.ValidateParameterNotMissing(lstParameters, new string[] { "Integration" });
            string strIntegrationName = base.GetValue(lstParameters, "Integration");
            // Get the source directory path and destination directory path.
            string strNamespace = base.GetValue(lstParameters, "Namespace");
            // A missing or empty Namespace defaults to "com.WelmeRel".
            if (string.IsNullOrEmpty(strNamespace))
            {
                strNamespace = "com.WelmeRel"; //If no namespace exist, use com.WelmeRel
            }
            string strIntegrationFolder = base.GetValue(lstParameters, "IntegrationFolder");
            // A missing or empty IntegrationFolder defaults to "Integration".
            if (string.IsNullOrEmpty(strIntegrationFolder))
            {
                strIntegrationFolder = "Integration"; //If no integration folder exist, use Integration
            }
            // Example: namespace com.WelmeRel, Integration X and the default folder give
            // DeployPackagesAbsolutePath\com.WelmeRel\X\Integration, copied to
            // InstallationRoot\Integrations\X.
            string strSrcDirPath = ServerConfiguration.DeployPackagesAbsolutePath + "\\" + strNamespace + "\\" + strIntegrationName + "\\" + strIntegrationFolder;

            string strDestDirPath = ServerConfiguration.InstallationRootAbsolutePath + "\\Integrations\\" + strIntegrationName;
            // Mutates the caller's list. GetValue returns the first match, so a
            // SourceDirectoryPath or DestinationDirectoryPath already in the list takes precedence
            // over these.
            lstParameters.Add(new DeployOperationParameter("SourceDirectoryPath", strSrcDirPath));
            lstParameters.Add(new DeployOperationParameter("DestinationDirectoryPath", strDestDirPath));
            base.Execute(lstParameters);
        }
    }
    #endregion
}
