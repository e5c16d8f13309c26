/*
 * Clears the localization resource caches through LocaleFactory so that later lookups do not use
 * cached language texts. The operation needs no parameters, and the only thing that can fail is
 * the cache clear itself.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.ObjectEvent;

namespace WelmeRel.Deploy.Operation
{
    [Loadable]
    public class ScanLanguageFilesOperation : DeployOperation
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override string Name
        {
            get { return "ScanLanguageFiles"; }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ScanLanguageFiles");

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            string strStepIndex = GetValue(lstParameters, "StepIndex");


            try
            {
                // Update the resource caches

                LocaleFactory.ClearResourceCaches();
            }
            catch (Exception e)
            {
                // Any failure from clearing the caches is logged with its exception type, then
                // rethrown as a DeployOperationException made of the scan-language-files key, the
                // separator and the original message.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strMsg = string.Format("Could not clear resource caches. Message:{0}", e.Message);
                m_nlog.Error(strMsg);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_LANGUAGE_FILES + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }
        #endregion
    }
}
