/*
 * Exposes deployment operations as JSON-RPC methods, each of which forwards its arguments
 * unchanged to one facade object and returns that facade's result. The Deploy service creates a
 * JsonDeployFacade the first time any method reads the DeployFacade property, then reuses it for
 * later calls on the same service instance. The facade subclass supplies the session ID by reading
 * the session cookie of the current web request, so every call must run while a request is being
 * handled. Methods that only read are marked idempotent; those that download, scan, install,
 * upgrade, uninstall, save or delete are not.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;

using Jayrock.Json;

using System.Xml.Serialization;








using Privitix.Serialization;
using System.Xml.Schema;


using System.Web.Compilation;

using Privitix.Web;

using WelmeRel.Deploy;

namespace WelmeRel.Deploy.Web.Service.json {
    /// <summary>
    /// Every method takes appId first and passes it straight through, so the facade alone decides
    /// how the application is resolved; this class adds no validation or error handling of its own.
    /// </summary>
    public class Deploy : JsonServiceBase {
        #region SOAP equivalent functions
        /// <summary>
        /// Not marked Idempotent, so Jayrock accepts the call over HTTP POST only, since this
        /// method downloads and unpacks a package.
        /// </summary>
        [JsonRpcMethod]
        public void DownloadUnzipDeployPackage(int appId, string strRepositoryUrl, JsonObject joRepositoryDeployPackageBag, bool bBackupDeployPackage) { 
            DeployFacade.DownloadUnzipDeployPackage(appId, strRepositoryUrl, joRepositoryDeployPackageBag, bBackupDeployPackage);
        }

        /// <summary>
        /// Also left non-idempotent, so it is accepted over POST only, like the plain download.
        /// </summary>
        [JsonRpcMethod]
        public void DownloadUnzipDeployPackageForUpgrade(int appId, string strRepositoryUrl, JsonObject joRepositoryDeployPackageBag, bool bBackupDeployPackage) { 
            DeployFacade.DownloadUnzipDeployPackageForUpgrade(appId, strRepositoryUrl, joRepositoryDeployPackageBag, bBackupDeployPackage);
        }

        /// <summary>
        /// Returns the facade's bool as is; without Idempotent it, too, is limited to POST.
        /// </summary>
        [JsonRpcMethod]
        public bool ScanDeployPackagesSetDefaultRepositoryUrl(int appId) { 
            return DeployFacade.ScanDeployPackagesSetDefaultRepositoryUrl(appId);
        }

        /// <summary>
        /// Idempotent=true lets Jayrock serve this read over HTTP GET as well; the facade builds
        /// the SerializationWrapper that is returned.
        /// </summary>
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRegisteredDeployPackages(int appId, bool bIncludeDeploySteps) { 
            return DeployFacade.GetRegisteredDeployPackages(appId, bIncludeDeploySteps);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetInstallableDeployPackagesInInstallOrder(int appId) { 
            return DeployFacade.GetInstallableDeployPackagesInInstallOrder(appId);
        }
        
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeployPackageFiles(int appId, int iDeployPackageID) { 
            return DeployFacade.GetDeployPackageFiles(appId, iDeployPackageID);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRegisteredDeployPackage(int appId, int iDeployPackageID, bool bIncludeDeploySteps) { 
            return DeployFacade.GetRegisteredDeployPackage(appId, iDeployPackageID, bIncludeDeploySteps);
        }

        [JsonRpcMethod]
        public void ScanScriptPlugins(int appId) { 
            DeployFacade.ScanScriptPlugins(appId);
        }
        
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRegisteredScriptPlugins(int appId) { 
            return DeployFacade.GetRegisteredScriptPlugins(appId);
        }

        /// <summary>
        /// Install, upgrade and uninstall each act on a single package ID and return nothing, so a
        /// failure can reach the caller only as an exception thrown by the facade.
        /// </summary>
        [JsonRpcMethod]
        public void InstallDeployPackage(int appId, int iDeployPackageID) { 
            DeployFacade.InstallDeployPackage(appId, iDeployPackageID);
        }

        [JsonRpcMethod]
        public void UpgradeDeployPackage(int appId, int iDeployPackageID) { 
            DeployFacade.UpgradeDeployPackage(appId, iDeployPackageID);
        }

        [JsonRpcMethod]
        public void UninstallDeployPackage(int appId, int iDeployPackageID) { 
            DeployFacade.UninstallDeployPackage(appId, iDeployPackageID);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetRepositoryDeployPackages(int appId, string strDeployPackagesRepositoryUrl) { 
            return DeployFacade.GetRepositoryDeployPackages(appId, strDeployPackagesRepositoryUrl);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetServerVersion(int appId) { 
            return DeployFacade.GetServerVersion(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetCurrentServerVersionDeployPackagesUrl(int appId, string strDeployRepositoryUrl) { 
            return DeployFacade.GetCurrentServerVersionDeployPackagesUrl(appId, strDeployRepositoryUrl);
        }

        /// <summary>
        /// Stays null until the DeployFacade property first runs.
        /// </summary>
        private JsonDeployFacade m_deployFacade = null;

        public JsonDeployFacade DeployFacade {
            get {
                // Built only once; every later call on this service instance gets the same facade
                // and shares any state it keeps.
                if (m_deployFacade == null) {
                    m_deployFacade = new JsonDeployFacade();
                }

                return m_deployFacade;
            }
        }
        #endregion

        #region Deployment portal GUI specific functions
        /// <summary>
        /// The calls below follow the same pattern: reads are idempotent, while saving and deleting
        /// a repository URL are not.
        /// </summary>
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeployRepositoryUrls(int appId) {
            return DeployFacade.GetDeployRepositoryUrls(appId);
        }

        [JsonRpcMethod]
        public void SaveDeployRepositoryUrl(int appId, string strRepositoryUrl) {
            DeployFacade.SaveDeployRepositoryUrl(appId, strRepositoryUrl);
        }

        [JsonRpcMethod]
        public void DeleteDeployRepositoryUrl(int appId, string strRepositoryUrl) {
            DeployFacade.DeleteDeployRepositoryUrl(appId, strRepositoryUrl);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeployPackageInstallerDeviceID(int appId) {
            return DeployFacade.GetDeployPackageInstallerDeviceID(appId);
        }
        
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetSiteDeployRepositoryUrl(int appId) {
            return DeployFacade.GetSiteDeployRepositoryUrl(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUpgradableDeployPackages(int appId) {
            return DeployFacade.GetUpgradableDeployPackages(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetOEMDeployPackages(int appId) {
            return DeployFacade.GetOEMDeployPackages(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetSupportDaysLeft(int appId) {
            return DeployFacade.GetSupportDaysLeft(appId);
        }
        #endregion
    }

    /// <summary>
    /// Ties the deploy logic to ASP.NET by overriding only how the session ID is obtained.
    /// </summary>
    public class JsonDeployFacade : DeployFacade {
        protected override int GetSessionID {
            get {
                // Reads the cookie from HttpContext.Current, so this property must be read on a
                // thread that is handling a web request; outside one there is no current context
                // to take the cookie from.
                return SessionCookie.Get(System.Web.HttpContext.Current).SessionID;
            }
        }
    }
}
