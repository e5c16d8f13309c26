using System;
using System.Collections.Generic;
using NLog;
using Privitix.ObjectEvent;

namespace WelmeRel.Deploy.Operation
{
    [Privitix.Reflection.Loadable]
    public class SetDeployPackageFilesCopiedFlagWithRefCountOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "SetDeployPackageFilesCopiedFlagWithRefCount"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetDeployPackageFilesCopiedFlagWithRefCount");
            ValidateParameterNotMissing(lstParameters, new string[] { "CopiedFlag" });
            
            // Despite the variable name, this is the CopiedFlag value. bool.Parse accepts only
            // "true" or "false", in any case, and throws on anything else before the try.
            bool bIsWhitelisted = bool.Parse(GetValue(lstParameters, "CopiedFlag"));
            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");


            try
            {
                // get the deployment package files that we should set as copied
                DeployPackageManager deployPackageManager = new DeployPackageManager();
                // Only packages that are not deleted are looked up. A null result is raised as an
                // error below.
                DeployPackageBag deployPackageBag = deployPackageManager.GetNotDeletedDeployPackage(int.Parse(strDeployPackageID), false);

                if (deployPackageBag != null)
                {
                    List<int> lstDeployPackageFileIDs = deployPackageBag.DeployPackageFiles.ConvertAll<int>(deployPackageFile => deployPackageFile.ID);

                    if (lstDeployPackageFileIDs.Count > 0)
                    {
                        // Only files whose flag actually changes are passed on, so running the
                        // step twice does not change a count twice.
                        if (bIsWhitelisted == false)
                        {
                            // set the deploy package copied flag and ref count in database
                            m_nlog.Info("Marking deploy package files not copied and decreasing ref count");

                            // extract the deployment package files which are currently marked copied
                            List<int> lstDeployPackageFileIDsIsNotCopiedAndDecreaseRefCount = new List<int>();
                            foreach (DeployPackageFileBag aDeployPackageFile in deployPackageBag.DeployPackageFiles)
                            {
                                // We don't want to set the file flag and decrease ref count if the file was already blacklisted (this might mess up our ref cnt).
                                // This could happen in the case there are multiple deploy packages that contains the same (file.dll) and they are blacklisted at the same time
                                if (aDeployPackageFile.Copied)
                                {
                                    lstDeployPackageFileIDsIsNotCopiedAndDecreaseRefCount.Add(aDeployPackageFile.ID);
                                }
                                else
                                {
                                    m_nlog.Info("The file was already marked not copied. Skipping file.");
                                }
                            }

                            // The list may be empty when every file was already uncopied. It is
                            // passed on anyway.
                            deployPackageManager.SetDeployPackageFilesNotCopiedDecreaseRefCount(lstDeployPackageFileIDsIsNotCopiedAndDecreaseRefCount);
                        }
                        else
                        {
                            // set the deploy package copied flag in database
                            m_nlog.Info("Marking deploy package files copied and increasing ref count");
                        
                            // extract the deployment package files which are not marked copied yet
                            List<int> lstDeployPackageFileIDsCopiedAndIncreaseRefCount = new List<int>();
                            foreach (DeployPackageFileBag aDeployPackageFile in deployPackageBag.DeployPackageFiles)
                            {                                
                                // We don't want to increase the ref count if the file was already +1. This could happen in the case there are multiple deploy packages that contains the same (file.dll)
                                if (!aDeployPackageFile.Copied)
                                {
                                    lstDeployPackageFileIDsCopiedAndIncreaseRefCount.Add(aDeployPackageFile.ID);
                                }
                                else
                                {
                                    m_nlog.Info("The file was already marked copied. Skipping file.");
                                }
                            }

                            deployPackageManager.SetDeployPackageFilesCopiedIncreaseRefCount(lstDeployPackageFileIDsCopiedAndIncreaseRefCount);
                        }                        
                    }
                    else
                    {
                        m_nlog.Info("No deploy package files found for deploy package ID {0} name {1}.", deployPackageBag.ID, deployPackageBag.Name);
                    }
                }
                else
                {
                    // No deploy package found
                    
                    string strMsg = string.Format("No deploy package found with ID {0}", strDeployPackageID);
                    m_nlog.Error(strMsg);
                    // This exception is caught by the handler below and rethrown with the
                    // language-key prefix.
                    throw new DeployOperationException(strMsg);
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                // The full exception text is logged, but only the message goes into the thrown
                // key.
                string strMsg = string.Format("Error setting deploy package flag and ref count deploy package ID {0}. Message:{1}", strDeployPackageID, e.ToString());
                m_nlog.Error(strMsg);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_DEPLOY_PACKAGE_FILE_COPIED_FLAG + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }
        #endregion
    }
}
