/*
 * Removes the files a deploy package copied while keeping the shared reference counts in step.
 * Execute loads the package by DeployPackageID and refuses Core and ServerUpgrade packages. For
 * each entry marked copied, it decides whether the destination file is deleted and whether the ID
 * goes into the decrease list. After the loop the collected IDs go in one call to
 * SetDeployPackageFilesNotCopiedDecreaseRefCount, and only then is an exception thrown if any
 * entry failed.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using NLog;
using Privitix.Configuration;
using System.IO;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// HotDeleteFilesOperation class.
    /// </summary>
    [Privitix.Reflection.Loadable]
    public class HotDeleteFilesOperation : DeployOperation
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                return "HotDeleteFiles";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute HotDeleteFiles");

            string strStepIndex = GetValue(lstParameters, "StepIndex");
            // Parsing throws on a missing or non-numeric ID before anything is loaded or deleted.
            int iDeployPackageID = Int32.Parse(GetValue(lstParameters, "DeployPackageID"));

            // IDs to be marked not copied, with their destination reference count lowered, whether
            // or not the file itself was deleted.
            List<int> hotDeletedDeployPackageFilesDecreaseRefCount = new List<int>();
            List<int> hotDeletedDeployPackageFilesRefCountZero = new List<int>();
            List<DeployPackageFileBag> hotDeleteFailedDeployPackageFiles = new List<DeployPackageFileBag>();
            DeployPackageManager oDeployPackageManager = new DeployPackageManager();
            
            DeployPackageBag oDeployPackageBag = oDeployPackageManager.GetDeployPackage(iDeployPackageID, false);

            if (oDeployPackageBag == null)
            {
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DEPLOY_PACKAGE_NOT_FOUND + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + String.Format("Deploy package with ID {0} was not found", iDeployPackageID));
            }

            // Packages in the Core or ServerUpgrade category are rejected before any file is
            // examined.
            if (oDeployPackageBag.Category == DeployPackageCategory.Core || oDeployPackageBag.Category == DeployPackageCategory.ServerUpgrade)
            {
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_FILE_DELETE_OF_CORE_FILES_NOT_PERMITTED + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + String.Format("Deleting core files is not permitted.", iDeployPackageID));
            }

            foreach (DeployPackageFileBag bag in oDeployPackageBag.DeployPackageFiles)
            {
                // Only entries the package marked copied are considered; the others are logged at
                // trace level and left alone.
                if (bag.Copied)
                {
                    try
                    {
                        string strDestinationRootDirectoryPath = bag.DestinationRootDirectoryPath;
                        
                        if (strDestinationRootDirectoryPath == null)
                        {
                            throw new DeployOperationException("The file destination root directory path was null. This could possibly be the result of a manual database update because of change of installation directory. Please check database integrity.");
                        }

                        strDestinationRootDirectoryPath = Path.IsPathRooted(strDestinationRootDirectoryPath) ? strDestinationRootDirectoryPath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strDestinationRootDirectoryPath);
                        string strDestinationFilePath = Path.Combine(strDestinationRootDirectoryPath, bag.DestinationRootRelativeFilePath);

                        FileInfo fileInfo = new FileInfo(strDestinationFilePath);

                        // A destination that is already gone needs no delete, but this package's
                        // reference on it is still released.
                        if (!fileInfo.Exists)
                        {
                            hotDeletedDeployPackageFilesDecreaseRefCount.Add(bag.ID);
                        }
                        else
                        {
                            // Destinations under the NMEA service path are left alone entirely:
                            // the file is not deleted and the ID is not added, so the reference
                            // count does not change. The service path is made absolute, and both
                            // sides are lower-cased for the prefix test.
                            if (!strDestinationRootDirectoryPath.ToLower().StartsWith(Path.GetFullPath(ServerConfiguration.NMEAServiceAbsolutePath).ToLower()))
                            {
                                // The file is deleted only when this package holds the last
                                // reference (count 1) and the file was not present before the
                                // first hot copy. A count of 2 means another package still uses
                                // the file, and a pre-existing file is kept. In both of those
                                // cases this package's reference is still released.
                                if (bag.DestinationRefCount == 1 && !bag.DestinationExistedInitially)
                                {
                                    System.IO.File.Delete(fileInfo.FullName);
                                    hotDeletedDeployPackageFilesDecreaseRefCount.Add(bag.ID);
                                }
                                else
                                {
                                    hotDeletedDeployPackageFilesDecreaseRefCount.Add(bag.ID);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed entry stays out of the decrease list, so its copied flag and
                        // reference count are unchanged and a rerun will try it again.
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        string errorMessage = String.Format("Could not hot delete deploy package file ID {0} of deploy package {1}. Message {2}", bag.ID, oDeployPackageBag.Name, ex.Message);
                        m_nlog.Error(errorMessage);

                        hotDeleteFailedDeployPackageFiles.Add(bag);
                    }
                }
                else
                {
                    m_nlog.Trace("Deploy package file having source file path {0} was not marked copied by the deploy package. Skipping file delete.", bag.SourceFilePath);
                }
            }

            // This update is applied before the failure check, so the successful deletes are
            // recorded even when the step then throws.
            oDeployPackageManager.SetDeployPackageFilesNotCopiedDecreaseRefCount(hotDeletedDeployPackageFilesDecreaseRefCount);

            if (hotDeleteFailedDeployPackageFiles.Count > 0)
            {
                m_nlog.Info("Some files could not be deleted");

                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_FILE_DELETE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +  "Some files could not be deleted");
            }

            m_nlog.Info("Finished HotDeleteFiles Execute.");
        }
    }
}
