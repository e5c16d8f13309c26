/*
 * Blocks installing or upgrading a deploy package whose config file demands valid support when the
 * server's support licence has expired. Execute picks the config file through GetConfigFile, using
 * the stored package for INSTALL or a freshly discovered upgrade package for UPGRADE.
 * m_IsValidSupportRequired then reads the flag from that XML, and the support expiration date is
 * checked only when the flag is set. Operation exceptions pass through untouched, while any other
 * failure is logged and wrapped with the support error key.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using System.Xml;
using System.IO;
using Privitix.Configuration;
using Privitix.License;
using WelmeRel.Online.License;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// Validates the Support state.
    /// Example:
    /// ValidateSupportState ValidateSupportStateOperationType="INSTALL" DeployPackageID="1"
    /// </summary>
    [Loadable]
    public class ValidateSupportStateOperation : DeployOperation
    {
        public override string Name { get { return "ValidateSupportState"; } }

        public enum OperationType
        {
            INSTALL,
            UPGRADE
        }

        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region DeployOperation Members

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ValidateSupportState");
            // Only the operation type is checked for presence; a missing DeployPackageID surfaces
            // as a parse error inside the try and is wrapped.
            ValidateParameterNotMissing(lstParameters, new string[]{"ValidateSupportStateOperationType"});
            try
            {
                OperationType strOperationType = (OperationType)Enum.Parse(typeof(OperationType), GetValue(lstParameters, "ValidateSupportStateOperationType"));
                int iDeployPackageID = int.Parse(this.GetValue(lstParameters, "DeployPackageID"));
                string configFile;
                DeployPackageManager manager = new DeployPackageManager();
                DeployPackageBag originalBag = manager.GetDeployPackage(iDeployPackageID, false);
                configFile = GetConfigFile(originalBag, manager, strOperationType);
                if (m_IsValidSupportRequired(configFile))
                {
                    SupportLicenseManager supportLicenseManager = new SupportLicenseManager(ServerID.GetServerID());
                    DateTime? expirationDate = supportLicenseManager.GetExpirationDate();
                    // An expiration on or before today's UTC date rejects the package, so a date
                    // equal to today already fails. A null date skips the rejection.
                    if ((expirationDate != null) && expirationDate <= DateTime.UtcNow.Date)
                    {
                        throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_VALIDATE_SUPPORT_NOSUPPORT + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "Valid support is required for installing/updating this package");
                    }
                }
            }
            catch (DeployOperationException e)
            {
                // Rethrown before the general catch so that the support-required key is not
                // rewrapped as a generic error.
                throw e;
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_VALIDATE_SUPPORT_ERROR + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + e.Message);
            }
        }

        /// <summary>
        /// Returns an absolute config path, combining a relative path with the installation root
        /// and keeping a rooted one. INSTALL needs a stored config path, UPGRADE needs a package
        /// discoverable in the upgrade area, and any other value throws.
        /// </summary>
        public string GetConfigFile(DeployPackageBag originalBag, DeployPackageManager deployPackageManager, OperationType operationType)
        {
            string strConfigFile = null;
            if (operationType == OperationType.INSTALL)
            {
                if (originalBag.ConfigFilePath == null)
                {
                    throw new WelmeRelDeployException("Config file path was null for deploy package ID " + originalBag.ID);
                }
                strConfigFile = originalBag.ConfigFilePath;
            }
            else if (operationType == OperationType.UPGRADE)
            {
                // For namespace ns and name Pkg, this builds the upgrade root followed by \ns\Pkg
                // with backslash separators.
                string upgradeDirectoryPath = ServerConfiguration.UpgradeDeployPackagesAbsolutePath + @"\" + originalBag.Namespace + @"\" + originalBag.Name;
                DeployPackageBag upgradeBag = deployPackageManager.DiscoverLocalDeployPackage(upgradeDirectoryPath);
                if (upgradeBag == null)
                {
                    throw new WelmeRelDeployException("Upgrade config file not found for deploy package ID " + originalBag.ID);
                }
                strConfigFile = upgradeBag.ConfigFilePath;
            }
            else
            {
                throw new WelmeRelDeployException("Invalid operation type");
            }
            return (Path.IsPathRooted(strConfigFile)) ? strConfigFile : Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, strConfigFile);
        }

        #endregion

        /// <summary>
        /// Streams the XML, finds the first DeployPackage element, then takes the first
        /// RequiresValidSupport element appearing anywhere after it; its trimmed text must parse as
        /// an integer. For example, 1 gives true, 0 or -1 give false, text like yes throws
        /// FormatException, and a file without the element gives false.
        /// </summary>
        private bool m_IsValidSupportRequired(string strXmlFilePath)
        {
            if (strXmlFilePath == null)
            {
                throw new WelmeRelDeployException("Xml file path is null");
            }
            XmlReaderSettings settings = new XmlReaderSettings();
            // With no resolver, external resources referenced by the document are not fetched.
            settings.XmlResolver = null;
            settings.ValidationType = ValidationType.None;
            settings.ProhibitDtd = false;

            using (XmlReader reader = XmlReader.Create(strXmlFilePath, settings))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName == "DeployPackage")
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    if (reader.LocalName == "RequiresValidSupport")
                                    {
                                        int iIsValidSupportRequired = int.Parse(reader.ReadString().Trim());
                                        if (iIsValidSupportRequired > 0)
                                        {
                                            return true;
                                        }
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
