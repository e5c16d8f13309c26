/*
 * Looks up a deploy package that is not marked deleted by name and namespace and stores a new
 * repository URL against its ID. The lookup and the update share one try, so a missing package
 * gets its own error key, distinct from any other failure.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;
using WelmeRel.Deploy.DAO;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Sets the repository url of a deploy package.
    /// </summary>
    [Loadable]
    public class SetRepositoryUrlOperation : DeployOperation
    {
        public override string Name { get { return "SetRepositoryUrl"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        //Params
        string m_strDeployPackageName = null;
        /// <summary>
        /// These fields hold the parameters of the most recent Execute call; they are reassigned at
        /// its start.
        /// </summary>
        string m_strDeployPackageNamespace = null;
        string m_strRepositoryUrl = null;

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute SetRepositoryUrl");
            this.ValidateParameterNotMissing(lstParameters, new string[] {"RepositoryUrl", "DeployPackageName", "DeployPackageNamespace" });
            m_strDeployPackageName = GetValue(lstParameters, "DeployPackageName");
            m_strDeployPackageNamespace = GetValue(lstParameters, "DeployPackageNamespace");
            m_strRepositoryUrl = GetValue(lstParameters, "RepositoryUrl");

            try
            {
                DeployPackageManager manager = new DeployPackageManager();
                // The lookup by name and namespace yields the ID that the URL setter needs.
                DeployPackageBag updatedBag = manager.GetNotDeletedDeployPackage(m_strDeployPackageName, m_strDeployPackageNamespace, false);
                manager.SetDeployPackageRepositoryUrl(updatedBag.ID, m_strRepositoryUrl);
            }
            catch (Privitix.DAO.NotFoundException e)
            {
                // This handler must precede the general catch so that a missing package maps to
                // the not-found key instead of the generic repository URL key.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                m_nlog.Error(e.Message);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_REPOSITORYURL_DEPLOYPACKAGE_NOT_FOUND + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
            catch (Exception e2)
            {
                m_nlog.ErrorException(e2.GetType().ToString(), e2);
                m_nlog.Error(e2.Message);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SET_REPOSITORYURL_SET_REPOSITORYURL + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e2.Message);
            }
        }

        #endregion

        
    }
}
