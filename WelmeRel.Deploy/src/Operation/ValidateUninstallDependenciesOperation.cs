using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Verifies that the specified deploy package may be removed/uninstalled regarding dependency criteria.
    /// May not be removed/uninstalled if another package has install dependency towards this package.
    /// Example:
    /// ValidateUninstallDependencies DeployPackageID="1"
    /// </summary>
    [Loadable]
    public class ValidateUninstallDependenciesOperation : DeployOperation
    {
        public override string Name { get { return "ValidateUninstallDependencies"; } }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ValidateUninstallDependencies");
            int deployPackageID = int.Parse(GetValue(lstParameters, "DeployPackageID"));
            try
            {
                DeploymentDependencyValidator validator = new DeploymentDependencyValidator();
                List<DeployPackageBag> lstFailingDependencies = validator.GetFailingUninstallDependants(deployPackageID);
                if (lstFailingDependencies.Count > 0)
                {
                    string strError = "You must uninstall the following plugins first: " + validator.CreateDependenciesString(lstFailingDependencies);
                    throw new DeployOperationException(strError, false);
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strError = String.Format("Error while validating uninstall dependency. Message: {0}", e.Message);
                m_nlog.Error(strError);
                throw e; //Rethrow to let this operation fail
            }
        }
        #endregion
    }
}
