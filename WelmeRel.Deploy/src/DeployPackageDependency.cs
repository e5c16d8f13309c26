using System;
using Privitix.Serialization;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Represents a dependency that a deploy package has on another deploy package. 
    /// </summary>
    [Serialize]
    public class DeployPackageDependency
    {
        #region JSON Serialized properties
        [Serialize]
        public int ID
        {
            get { return m_iID; }
            private set { m_iID = value; }
        }


        [Serialize]
        public int OwnerDeployPackageID
        {
            get { return m_iOwnerDeployPackageId; }
            private set { m_iOwnerDeployPackageId = value; }
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
            private set { m_strName = value; }
        }

        [Serialize]
        public string Namespace
        {
            get { return m_strNamespace; }
            private set { m_strNamespace = value; }
        }

        [Serialize]
        public string MinPackageVersion
        {
            get { return m_strMinPackageVersion; }
            private set { m_strMinPackageVersion = value; }
        }

        [Serialize]
        public string MaxPackageVersion
        {
            get { return m_strMaxPackageVersion; }
            private set { m_strMaxPackageVersion = value; }
        }

        [Serialize]
        public bool OnlyIfExists
        {
            get { return m_bOnlyIfExists; }
            private set { m_bOnlyIfExists = value; }
        }
        #endregion

        #region Variables
        private int m_iID;
        private int m_iOwnerDeployPackageId;
        private string m_strName;
        private string m_strNamespace;
        private string m_strMinPackageVersion;
        private string m_strMaxPackageVersion;
        private bool m_bOnlyIfExists;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs an instance of the DeployPackageDependency class. Sets bOnlyIfExists to false.
        /// </summary>
        public DeployPackageDependency()
        {

        }

        /// <summary>
        /// Constructs an instance of the DeployPackageDependency class. Sets bOnlyIfExists to false.
        /// </summary>
        public DeployPackageDependency(int iID, int iOwnerDeployPackageID, string strName, string strNamespace, string strMinPackageVersion)
            : this(iID, iOwnerDeployPackageID, strName, strNamespace, strMinPackageVersion, null, false)
        {
        }

        /// <summary>
        /// Constructs an instance of the DeployPackageDependency class. Sets bOnlyIfExists to false.
        /// </summary>
        public DeployPackageDependency(int iID, int iOwnerDeployPackageID, string strName, string strNamespace, string strMinPackageVersion, string strMaxPackageVersion)
            : this(iID, iOwnerDeployPackageID, strName, strNamespace, strMinPackageVersion, strMaxPackageVersion, false)
        {
        }

        /// <summary>
        /// Constructs an instance of the DeployPackageDependency class. 
        /// </summary>
        public DeployPackageDependency(int iID, int iOwnerDeployPackageID, string strName, string strNamespace, string strMinPackageVersion, bool bOnlyIfExists)
            : this(iID, iOwnerDeployPackageID, strName, strNamespace, strMinPackageVersion, null, bOnlyIfExists)
        {
        }
        
        /// <summary>
        /// Constructs an instance of the DeployPackageDependency class. 
        /// </summary>
        public DeployPackageDependency(int iID, int iOwnerDeployPackageID, string strName, string strNamespace, string strMinPackageVersion, string strMaxPackageVersion, bool bOnlyIfExists)
        {
            if (string.IsNullOrEmpty(strName))
            {
                throw new ArgumentException("Name must be specified");
            }
            if (string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace must be specified");
            }
            if (string.IsNullOrEmpty(strMinPackageVersion))
            {
                throw new ArgumentException("MinPackageVersion must be specified");
            }
            // Only parsed to validate; the string form is what is stored.
            try
            {
                Version v = new Version(strMinPackageVersion);
            }
            catch(Exception ex)
            {
                throw new ArgumentException("MinPackageVersion was not in a valid format. Format should match Major.Minor.Build.Revision, e.g 2.0.5.1418", ex);
            }

            if(strMaxPackageVersion != null)
            {
                try
                {
                    Version v = new Version(strMaxPackageVersion);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("MaxPackageVersion was not in a valid format. Format should match Major.Minor.Build.Revision, e.g 2.0.5.1418", ex);
                }
            }

            m_iID = iID;
            m_iOwnerDeployPackageId = iOwnerDeployPackageID;
            m_strName = strName;
            m_strNamespace = strNamespace;
            m_strMinPackageVersion = strMinPackageVersion;
            m_strMaxPackageVersion = strMaxPackageVersion;
            m_bOnlyIfExists = bOnlyIfExists;
        }
        #endregion

        /// <summary>
        /// Checks if the deploypackage given as a parameter satisfies this dependency. 
        /// </summary>
        /// <param name="deployPackageBag">
        /// The deploy package bag representing the package for which this dependency is tested. 
        /// </param>
        public bool IsSatisfiedByDeployPackage(DeployPackageBag deployPackageBag)
        {
            // With no package bag, an OnlyIfExists dependency counts as met and a required one
            // does not.
            bool bIsSatisfied = m_bOnlyIfExists;

            if (deployPackageBag != null)
            {
                Version minDependencyVersion = new Version(this.MinPackageVersion);
                // Throws if the bag has no valid PackageVersionString.
                Version currentDeployedVersion = new Version(deployPackageBag.PackageVersionString);

                // The minimum is inclusive: 2.0.5.1418 satisfies a minimum of 2.0.5.1418.
                if (Name == deployPackageBag.Name && Namespace == deployPackageBag.Namespace &&
                        currentDeployedVersion >= minDependencyVersion &&
                        deployPackageBag.InstallStatus == InstallStatus.Installed)
                {
                    bIsSatisfied = true;
                }
                else if (m_bOnlyIfExists)
                {
                    // An OnlyIfExists dependency is also met when the given package is not
                    // installed; other statuses, or a wrong name or namespace, fail it.
                    bIsSatisfied = deployPackageBag.InstallStatus == InstallStatus.Uninstalled;
                }
            }

            return bIsSatisfied;
        }

        /// <summary>
        /// Checks if the deploypackage given as a parameter satisfies this dependency. 
        /// </summary>
        /// <param name="deployPackageBag">
        /// The deploy package bag representing the package for which this dependency is tested. 
        /// </param>
        /// <returns>
        /// Returns true if the package version does not exceed the maximum allrowed version as per this dependency, false otherwise. 
        /// Returns true if there is no maximum version. 
        /// </returns>
        public bool IsMaxVersionSatisfiedByDeployPackage(DeployPackageBag deployPackageBag)
        {
            bool bIsSatisfied = true;

            // No maximum, or no package, always counts as satisfied.
            if (deployPackageBag != null && MaxPackageVersion != null)
            {
                Version currentDeployedVersion = new Version(deployPackageBag.PackageVersionString);

                if (Name == deployPackageBag.Name && Namespace == deployPackageBag.Namespace &&
                         deployPackageBag.InstallStatus == InstallStatus.Installed &&
                        currentDeployedVersion > new Version(MaxPackageVersion))
                {
                    bIsSatisfied = false;
                }
            }

            return bIsSatisfied;
        }

        /// <summary>
        /// Returns an identifying string in format Namespace:Name:MinPackageVersion. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Feeds the package checksum, so changing this format changes every package checksum.
            string strIdentifier = Namespace + ":" + Name + ":" + MinPackageVersion;
            if (MaxPackageVersion != null)
                strIdentifier += ":" + MaxPackageVersion;
            return strIdentifier;
        }
    }
}
