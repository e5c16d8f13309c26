/*
 * Logs the start and the successful end of plugin package operations (install, upgrade, uninstall,
 * executing deploy operations, and download and unzip) as user-action entries in the Deploy
 * category. Each Begin event writes an unconfirmed entry under the Guid it carries. The matching
 * Completed event loads the entry with that same Guid, replaces its message and marks it
 * confirmed, so a finished operation updates its earlier record instead of adding a new one. If
 * the writer still has no object data afterwards, the package is serialized into it.
 */
using System;
using Privitix.ObjectEvent;
using WelmeRel.Terminal.UserAction;
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Deploy;
using NLog;

namespace WelmeRel.Terminal.UserAction.Handlers
{
    [Loadable(Description = "DeployPackage handler.", Installable = true)]
    public class DeployPackageHandler : UserActionEventHandlerBase
    {
        #region Reflection

        public override void Register(ObjectEventManager em)
        {
            // Each Begin operation here has a Completed counterpart below, and Process pairs the
            // two through the Guid in the event arguments.
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Begin_InstallDeployPackage");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Begin_UpgradeDeployPackage");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Begin_UninstallDeployPackage");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Begin_ExecuteDeployOperations");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Begin_DownloadUnzipDeployPackage");
            

            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Completed_InstallDeployPackage");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Completed_UpgradeDeployPackage");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Completed_UninstallDeployPackage");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Completed_ExecuteDeployOperations");
            em.Subscribe(0, typeof(DeployPackageBag), 0, this.GetType(), "Completed_DownloadUnzipDeployPackage");
        }

        #endregion        

        #region ObjectEvents
 
        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            // A direct cast: a sender of another type throws, and OnEvent catches and logs the
            // exception.
            DeployPackageBag obj = (DeployPackageBag)sender;

            if (obj != null)
            {
                // The soft cast leaves args null for arguments that are not an array, which skips
                // every branch below instead of throwing.
                object[] args = arg as object[];

                // set default
                writer.Category = "Deploy";

                // At least three entries are required, with a Guid first; only args[0] and an
                // optional args[3] are read. If the check fails, no message is set here, so
                // OnEvent writes nothing unless the writer already holds one.
                if (args != null && args.Length >= 3 && args[0] is Guid)
                {
                    Guid guid = (Guid)args[0];

                    // Begin

                    if (string.Compare(strOperation, "Begin_InstallDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Begin entries are written unconfirmed under the caller's Guid so that
                        // the Completed event can find them.
                        writer.Guid = guid;
                        writer.Message = string.Format("Installing plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = false;
                    }
                    else if (string.Compare(strOperation, "Begin_UpgradeDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        writer.Guid = guid;
                        writer.Message = string.Format("Updating plugin '{0}' ({1}) to version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = false;
                    }
                    else if (string.Compare(strOperation, "Begin_UninstallDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        writer.Guid = guid;
                        writer.Message = string.Format("Uninstalling plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = false;
                    }
                    else if (string.Compare(strOperation, "Begin_ExecuteDeployOperations", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        string strText = "ExecuteDeployOperations";

                        // A string in a fourth argument replaces the default label; for example
                        // args[3] = "Migrate" gives "Migrate: plugin 'Maps' (7) version 2.1."
                        strText = (args.Length > 3 && args[3] is string) ? (string)args[3] : strText;

                        writer.Guid = guid;
                        writer.Message = strText + string.Format(": plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = false;
                    }
                    else if (string.Compare(strOperation, "Begin_DownloadUnzipDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        writer.Guid = guid;
                        writer.Message = string.Format("Downloading plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = false;
                    }

                    // Completed successfully

                    else if (string.Compare(strOperation, "Completed_InstallDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Loads the entry that the Begin event wrote under the same Guid, then
                        // overwrites its message and confirms it.
                        writer.LoadByGuid(guid);
                        writer.Message = string.Format("Installed plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = true;
                    }
                    else if (string.Compare(strOperation, "Completed_UpgradeDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        writer.LoadByGuid(guid);
                        writer.Message = string.Format("Updated plugin '{0}' ({1}) to version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = true;
                    }
                    else if (string.Compare(strOperation, "Completed_UninstallDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        writer.LoadByGuid(guid);
                        writer.Message = string.Format("Uninstalled plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = true;
                    }
                    else if (string.Compare(strOperation, "Completed_ExecuteDeployOperations", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        string strText = "ExecuteDeployOperations";

                        // Same optional label rule as in the Begin case, so both entries use the
                        // same label.
                        strText = (args.Length > 3 && args[3] is string) ? (string)args[3] : strText;

                        writer.LoadByGuid(guid);
                        writer.Message = strText + string.Format(": plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = true;
                    }
                    else if (string.Compare(strOperation, "Completed_DownloadUnzipDeployPackage", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        writer.LoadByGuid(guid);
                        writer.Message = string.Format("Downloaded plugin '{0}' ({1}) version {2}.", obj.Name, obj.ID, obj.PackageVersionString);
                        writer.Confirmed = true;
                    }
                }

                // A loaded entry may already carry object data; this check keeps it instead of
                // serializing the package again.
                if (writer.ObjectData == null)
                {
                    // Get object data
                    writer.ObjectData = this.m_GetObjectData(obj);
                }
            }
        }

        /// <summary>
        /// Serializes the package bag directly through the base class's XML path.
        /// </summary>
        private string m_GetObjectData(DeployPackageBag obj)
        {
            string strObjectData = this.GetObjectDataSerialize(obj);
            return strObjectData;
        }
        #endregion
    }
}
