using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.ObjectEvent;
using System.IO;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// A deploy package, belongs to a deploy unit. Holds the name and description of the package as well as information regarding the files that should be deployed.
    /// </summary>
    [Serialize]
    public class DeployPackageBag : DeployPackageBase, IPublisher
    {
        #region Privates
        /// <summary>
        /// -1 marks a package that has no database ID, as with the parameterless constructor used
        /// for deserialization.
        /// </summary>
        private int m_iID = -1;
        private string m_strInstallNotes;
        private string m_strConfigFilePath;
        private List<DeployPackageFileBag> m_lstDeployPackageFiles;
        private InstallStatus m_installStatus;
        private List<DeployStepBag> m_lstInstallSteps;
        private List<DeployStepBag> m_lstUninstallSteps;
        private bool m_bDeleted;
        #endregion

        /// <summary>
        /// Initializes a new instance of the DeployPackageBag class.
        /// </summary>
        public DeployPackageBag()
        {
        }

        /// <summary>
        /// Convenience overload for packages that are not deleted; it forwards everything with
        /// bDeleted false.
        /// </summary>
        public DeployPackageBag(int iID, string strName, string strNamespace, string strCategory, string strDescription, string strInstallNotes, string strConfigFilePath,
            string strPackageVersion, string strServerVersion, List<DeployPackageFileBag> lstDeployPackageFiles, InstallStatus installStatus, string strRepositoryUrl,
            List<DeployStepBag> lstInstallSteps, List<DeployStepBag> lstUninstallSteps, List<DeployPackageDependency> lstDeployPackageDependencies) :
            this(iID, strName, strNamespace, strCategory, strDescription, strInstallNotes, strConfigFilePath, strPackageVersion, strServerVersion, lstDeployPackageFiles, installStatus, strRepositoryUrl,
            lstInstallSteps, lstUninstallSteps, lstDeployPackageDependencies, false)
        {
        }

        public DeployPackageBag(int iID, string strName, string strNamespace, string strCategory, string strDescription, string strInstallNotes, string strConfigFilePath,
            string strPackageVersion, string strServerVersion, List<DeployPackageFileBag> lstDeployPackageFiles, InstallStatus installStatus, string strRepositoryUrl,
            List<DeployStepBag> lstInstallSteps, List<DeployStepBag> lstUninstallSteps, List<DeployPackageDependency> lstDeployPackageDependencies, bool bDeleted) :
            base(strName, strNamespace, strDescription, strCategory, strPackageVersion, strServerVersion, lstDeployPackageDependencies, strRepositoryUrl)
        {
            m_iID = iID;
            m_strInstallNotes = strInstallNotes;
            m_strConfigFilePath = strConfigFilePath;
            // The lists are stored as given, not copied, so later changes by the caller show
            // through this bag; null lists stay null.
            m_lstDeployPackageFiles = lstDeployPackageFiles;
            m_installStatus = installStatus;
            m_lstInstallSteps = lstInstallSteps;
            m_lstUninstallSteps = lstUninstallSteps;
            m_bDeleted = bDeleted;
        }

        #region Public properties
        /// <summary>
        /// The database Id of the deploy package 
        /// </summary>
        [Serialize(Name="id")]
        public int ID
        {
            get { return m_iID; }
            private set { m_iID = value; }
        }
        /// <summary>
        /// Notes that should be written to user when package is being installed. Typically a notification that a specific version of software is needed.
        /// </summary>
        [Serialize]
        public string InstallNotes
        {
            get { return m_strInstallNotes; }
            private set { m_strInstallNotes = value; }
        }
        /// <summary>
        /// Path to config file of the deploy package. Can be null or empty
        /// </summary>
        [Serialize]
        public string ConfigFilePath
        {
            get { return m_strConfigFilePath; }
            private set { m_strConfigFilePath = value; }
        }
        /// <summary>
        /// Files (Dll, exe, ini, css, xml, jpeg etc ) to deploy in this package
        /// </summary>
        public List<DeployPackageFileBag> DeployPackageFiles
        {
            get { return m_lstDeployPackageFiles; }
            private set { m_lstDeployPackageFiles = value; }
        }
        /// <summary>
        /// Status of this package on the local machine. AvailableNotInstalled, AvailableInstalled etc
        /// </summary>
        [Serialize]
        public InstallStatus InstallStatus
        {
            get { return m_installStatus; }
            private set { m_installStatus = value; }
        }
        /// <summary>
        /// The steps to perform when installing deploy package.
        /// </summary>
        [Serialize]
        public List<DeployStepBag> InstallSteps
        {
            get { return m_lstInstallSteps; }
            private set { m_lstInstallSteps = value; }
        }

        /// <summary>
        /// The steps to perform when uninstalling the deploy package.
        /// </summary>
        [Serialize]
        public List<DeployStepBag> UninstallSteps
        {
            get { return m_lstUninstallSteps; }
            private set { m_lstUninstallSteps = value; }
        }
        /// <summary>
        /// True if package is marked as deleted
        /// </summary>
        public bool Deleted
        {
            get { return m_bDeleted; }
            private set { m_bDeleted = value; }
        }
        #endregion



        /// <summary>
        /// Returns the unique name of this package composed by <Namespace>.<Name>.<Version> 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, namespace "A", name "B" and version "1.0" give "A.B.1.0"; the dots are
            // not escaped, so dotted parts make the string ambiguous.
            return Namespace + "." + Name + "." + PackageVersionString;
        }


    }
}
