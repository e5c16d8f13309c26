/*
 * Copies the not-yet-copied files of one deploy package into place and records the outcome in the
 * package store. Execute loads the package by the DeployPackageID parameter and walks its file
 * entries. For each entry it resolves source and destination against the installation root,
 * decides whether to copy, and sorts the file ID into one of three lists. Only after the loop are
 * the collected IDs written back through DeployPackageManager, first the copied flag with the
 * ref-count increase, then the existed-initially flags. If any file failed, an exception is thrown
 * after that write, so the successful copies stay recorded.
 */
using Privitix.IO;
using System;
using System.Collections.Generic;
using Privitix.DAO;
using NLog;
using System.IO;
using System.Diagnostics;
using Privitix.Configuration;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// HotCopyFilesOperation class.
    /// </summary>
    [Privitix.Reflection.Loadable]
    public class HotCopyFilesOperation : DeployOperation
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                return "HotCopyFiles";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute HotCopyFiles");

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            string strStepIndex = GetValue(lstParameters, "StepIndex");

            // Int32.Parse throws if the value is null or not an integer, and this happens before
            // any file is touched.
            int iDeployPackageID = Int32.Parse(strDeployPackageID);

            // IDs whose copy succeeded, or that were skipped on purpose because the destination
            // DLL was equal or newer; all of them are marked copied and their destination
            // reference count is raised.
            List<int> hotCopiedDeployPackageFilesIncreaseRefCount = new List<int>();
            // Subset of those IDs where the destination file was already there and no other
            // package referenced it; HotDeleteFiles reads this flag and keeps such files.
            List<int> hotCopiedDeployPackageFilesDestinationExistedInitially = new List<int>();
            // Entries that failed for any reason; a non-empty list makes the whole step throw at
            // the end.
            List<DeployPackageFileBag> hotCopyFailedDeployPackageFiles = new List<DeployPackageFileBag>();
            DeployPackageManager oDeployPackageManager = new DeployPackageManager();

            DeployPackageBag oDeployPackageBag = oDeployPackageManager.GetDeployPackage(iDeployPackageID, false);

            if (oDeployPackageBag == null)
            {
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DEPLOY_PACKAGE_NOT_FOUND + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + String.Format("Deploy package with ID {0} was not found", iDeployPackageID));
            }

            foreach (DeployPackageFileBag bag in oDeployPackageBag.DeployPackageFiles)
            {
                // Entries already marked copied are skipped, so a rerun only retries the files
                // that were not recorded as copied.
                if (!bag.Copied)
                {
                    // Every failure in this block, including the explicit throws below and
                    // exceptions from file access or version parsing, lands in the catch. The
                    // catch only marks this entry failed, and the loop continues with the next
                    // file.
                    try
                    {
                        string strSourceFilePath = bag.SourceFilePath;

                        if (strSourceFilePath == null)
                        {
                            throw new DeployOperationException("Source file path was null");
                        }

                        // A relative source path is taken relative to the installation root; a
                        // rooted path is used as it is.
                        strSourceFilePath = Path.IsPathRooted(strSourceFilePath) ? strSourceFilePath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strSourceFilePath);
                        FileInfo dsiSource = new FileInfo(strSourceFilePath);

                        if (!dsiSource.Exists)
                        {
                            throw new DeployOperationException(String.Format("Source file {0} does not exist.", strSourceFilePath));
                        }

                        string strDestinationRootDirectoryPath = bag.DestinationRootDirectoryPath;

                        if (strDestinationRootDirectoryPath == null)
                        {
                            throw new DeployOperationException("The file destination root directory path was null. This could possibly be the result of a manual database update because of change of installation directory. Please check database integrity.");
                        }

                        strDestinationRootDirectoryPath = Path.IsPathRooted(strDestinationRootDirectoryPath) ? strDestinationRootDirectoryPath : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strDestinationRootDirectoryPath);
                        // Only destinations under the IIS folder of the installation root are
                        // handled, with the prefix compared case-insensitively. Entries whose
                        // destination lies elsewhere are not copied, not recorded and not reported
                        // as failed.
                        string strIISPath = Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, "IIS");
                        
                        if (strDestinationRootDirectoryPath.ToLower().StartsWith(strIISPath.ToLower()))
                        {
                            string strDestinationFilePath = Path.Combine(strDestinationRootDirectoryPath, bag.DestinationRootRelativeFilePath);

                            // The paths are compared case-insensitively. A file that already sits
                            // at its destination needs no copy, and because it is added to no list
                            // it stays unmarked.
                            if (strSourceFilePath.ToLower().Equals(strDestinationFilePath.ToLower()))
                            {
                                m_nlog.Info("File copy: Source and destination are the same for file {0}. Skipping file copy.", strSourceFilePath);
                            }
                            else
                            {
                                bool bIsDll = false;
                                bool bHigherVersion = false;
                                bool bDestinationExists = false;

                                FileInfo dsiDestination = new FileInfo(strDestinationFilePath);

                                if (dsiDestination.Exists)
                                {
                                    bDestinationExists = true;

                                    // The version check applies only to DLLs that already exist at
                                    // the destination. Any other file is created or overwritten
                                    // without a check.
                                    if (dsiSource.FullName.ToLower().EndsWith(".dll"))
                                    {
                                        bIsDll = true;
                                        FileVersionInfo fvi1 = FileVersionInfo.GetVersionInfo(dsiSource.FullName);
                                        FileVersionInfo fvi2 = FileVersionInfo.GetVersionInfo(dsiDestination.FullName);

                                        if (fvi1.FileVersion != null && fvi2.FileVersion != null)
                                        {
                                            Version version1 = new Version(fvi1.FileVersion);
                                            Version version2 = new Version(fvi2.FileVersion);
                                            if (version1 > version2)
                                            {
                                                bHigherVersion = true;
                                            }
                                        }
                                        else
                                        {
                                            bHigherVersion = true;
                                        }
                                    }
                                }

                                // The condition reduces to: copy when the destination is missing,
                                // when it is not a DLL, or when it is a DLL with a higher source
                                // version.
                                if (!(bDestinationExists && bIsDll != false) || (bIsDll && bDestinationExists && bHigherVersion))
                                {
                                    // A false result, rather than an exception, records the entry
                                    // as failed.
                                    if (FS.CopyFileWithRetry(strSourceFilePath, strDestinationFilePath, 2000, 30))
                                    {
                                        hotCopiedDeployPackageFilesIncreaseRefCount.Add(bag.ID);

                                        // Important: Only mark the destination as existing initially if it existed before the copy
                                        // and no other deploy package uses it, i.e. the destination reference count is 0
                                        if (bag.DestinationRefCount == 0 && bDestinationExists)
                                            hotCopiedDeployPackageFilesDestinationExistedInitially.Add(bag.ID);
                                    }
                                    else
                                    {
                                        hotCopyFailedDeployPackageFiles.Add(bag);
                                    }
                                }
                                else
                                {
                                    // An existing DLL at an equal or newer version is kept, but
                                    // the entry still counts as copied, so this package still
                                    // holds a reference on that destination.
                                    if (bIsDll && bDestinationExists && !bHigherVersion)
                                    {
                                        m_nlog.Info("Source file version was not greater than the existing destination file version. Will not overwrite, only mark copied and increase ref count.");
                                        hotCopiedDeployPackageFilesIncreaseRefCount.Add(bag.ID);

                                        if (bag.DestinationRefCount == 0)
                                            // Important: Only mark the destination as existing initially if no other
                                            // deploy package uses it, i.e. the destination reference count is 0
                                            hotCopiedDeployPackageFilesDestinationExistedInitially.Add(bag.ID);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failed entry is recorded first, and the error text gives the file ID
                        // and the package name.
                        hotCopyFailedDeployPackageFiles.Add(bag);

                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        string errorMessage = String.Format("Could not copy deploy package file ID {0} of deploy package {1}. Message {2}", bag.ID, oDeployPackageBag.Name, ex.Message);
                        m_nlog.Error(errorMessage);
                    }
                }
                else
                {
                    m_nlog.Trace("The file having source path {0} was already marked copied. Skipping hot copy.", bag.SourceFilePath);
                }
            }

            // Each list is written after the loop in a single call. The writes run even when some
            // files failed, with the ref-count update before the existed-initially flags.
            oDeployPackageManager.SetDeployPackageFilesCopiedIncreaseRefCount(hotCopiedDeployPackageFilesIncreaseRefCount);
            oDeployPackageManager.SetDeployPackageFileDestinationExistedInitally(hotCopiedDeployPackageFilesDestinationExistedInitially);

            // This exception is thrown only after the database updates, so the successful copies
            // remain recorded while the step itself reports failure.
            if (hotCopyFailedDeployPackageFiles.Count > 0)
            {
                m_nlog.Info("Some files could not be copied");

                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_FILE_COPY + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "Some files could not be copied");
            }

            m_nlog.Info("Finished HotCopyFiles Execute.");
        }
    }
}
