/*
 * Builds a command that asks for a deploy package to be downloaded from a URL and unpacked under a
 * destination root. The package's identity, versions, checksum, timeout and backup choice are
 * carried as named FRVAL sentences added to the base builder. The constructors check the required
 * strings before adding any sentence, so a rejected argument leaves nothing added. After
 * construction, AddDeployStep can be called any number of times, and each call appends one deploy
 * operation as a name followed by its key and value sentences.
 */
using System;
using WelmeRel.Online;
using Privitix.Nmea;
using NLog;

namespace WelmeRel.Deploy.Command
{
    public class DownloadUnzipDeployPackageCmdBuilder : ExecuteDeployOperationsCmdBaseBuilder
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        # region Constructors

        /// <summary>
        /// Delegates to the full constructor with a fixed WebRequestResponseTimeout of 100000 and
        /// passes the caller's backup choice through.
        /// </summary>
        public DownloadUnzipDeployPackageCmdBuilder(ROUTE route, string strDownloadUrl, string strTempDownloadPath, string strDestinationRootPath, string strDeployPackageName, string strDeployPackageNamespace, string strDeployPackagePackageVersion, string strDeployPackageServerVersion, string strDeployPackageCheckSum, bool bBackupDeployPackage) :
            this(route, strDownloadUrl, strTempDownloadPath, strDestinationRootPath, strDeployPackageName, strDeployPackageNamespace, strDeployPackagePackageVersion, strDeployPackageServerVersion, 100000, strDeployPackageCheckSum, bBackupDeployPackage)
        {
        }

        /// <summary>
        /// Uses the same fixed timeout of 100000 as the overload above, with BackupDeployPackage
        /// set to false.
        /// </summary>
        public DownloadUnzipDeployPackageCmdBuilder(ROUTE route, string strDownloadUrl, string strTempDownloadPath, string strDestinationRootPath, string strDeployPackageName, string strDeployPackageNamespace, string strDeployPackagePackageVersion, string strDeployPackageServerVersion, string strDeployPackageCheckSum) :
            this(route, strDownloadUrl, strTempDownloadPath, strDestinationRootPath, strDeployPackageName, strDeployPackageNamespace, strDeployPackagePackageVersion, strDeployPackageServerVersion, 100000, strDeployPackageCheckSum, false)
        {
        }

        /// <summary>
        /// The base builder receives the route together with the fixed values 0 and
        /// "_DownloadUnzipDeployPackage". Every other argument becomes a sentence, in the order
        /// added below.
        /// </summary>
        public DownloadUnzipDeployPackageCmdBuilder(ROUTE route, string strDownloadUrl, string strTempDownloadPath, string strDestinationRootPath, string strDeployPackageName, string strDeployPackageNamespace, string strDeployPackagePackageVersion, string strDeployPackageServerVersion, int iWebRequestResponseTimeout, string strDeployPackageCheckSum, bool bBackupDeployPackage) :
            base(route, 0, "_DownloadUnzipDeployPackage")
        {
            // IsNullOrEmpty rejects null and "" but lets whitespace-only text through, and the
            // same holds for each check below. The temp download path, the timeout and the backup
            // flag are not checked at all.
            if (string.IsNullOrEmpty(strDownloadUrl))
            {
                throw new ArgumentException("Download URL can not be null or empty");
            }

            if (string.IsNullOrEmpty(strDestinationRootPath))
            {
                throw new ArgumentException("Destination root path can not be null or empty");
            }

            if (string.IsNullOrEmpty(strDeployPackageName))
            {
                throw new ArgumentException("Deploy package name can not be null or empty");
            }

            if (string.IsNullOrEmpty(strDeployPackageNamespace))
            {
                throw new ArgumentException("Deploy package namespace can not be null or empty");
            }

            if (string.IsNullOrEmpty(strDeployPackagePackageVersion))
            {
                throw new ArgumentException("Deploy package package version can not be null or empty");
            }

            if (string.IsNullOrEmpty(strDeployPackageServerVersion))
            {
                throw new ArgumentException("Deploy package server version can not be null or empty");
            }

            if (string.IsNullOrEmpty(strDeployPackageCheckSum))
            {
                throw new ArgumentException("Deploy package checksum can not be null or empty");
            }
            
            // Sentences go in a fixed order, and the timeout and backup flag are always present.
            // With the shorter overloads the timeout is 100000.
            AddSentence(new FRVAL("DownloadUrl", strDownloadUrl));
            AddSentence(new FRVAL("DestinationRootPath", strDestinationRootPath));
            AddSentence(new FRVAL("DeployPackageName", strDeployPackageName));
            AddSentence(new FRVAL("DeployPackageNamespace", strDeployPackageNamespace));
            AddSentence(new FRVAL("DeployPackagePackageVersion", strDeployPackagePackageVersion));
            AddSentence(new FRVAL("DeployPackageServerVersion", strDeployPackageServerVersion));
            AddSentence(new FRVAL("WebRequestResponseTimeout", iWebRequestResponseTimeout));
            AddSentence(new FRVAL("CheckSum", strDeployPackageCheckSum));
            AddSentence(new FRVAL("BackupDeployPackage", bBackupDeployPackage));

            // Only null leaves TempDownloadPath out. An empty string passes this test and is added
            // as a sentence.
            if (strTempDownloadPath != null)
            {
                AddSentence(new FRVAL("TempDownloadPath", strTempDownloadPath));
            }
        }

        # endregion
      
        # region Interface

        /// <summary>
        /// Appends one deploy step after the sentences already present, and pairing depends only on
        /// order. For a step named Copy with parameters A=1 and B=2, the sentences are
        /// DeployOperationName=Copy, ParameterKey=A, ParameterValue=1, ParameterKey=B,
        /// ParameterValue=2. A later call simply continues the sequence.
        /// </summary>
        public void AddDeployStep(DeployStepBag deployStep)
        {
            // A null step throws before any sentence is added, so the command is left unchanged.
            if (deployStep == null)
            {
                throw new ArgumentException("deployStep can not be null or empty.");
            }

            AddSentence(new FRVAL("DeployOperationName", deployStep.Name));
            foreach (Operation.DeployOperationParameter operationParameter in deployStep.Parameters)
            {
                AddSentence(new FRVAL("ParameterKey", operationParameter.Key));
                AddSentence(new FRVAL("ParameterValue", operationParameter.Value));
            }
        }
      
        # endregion
    }
}
