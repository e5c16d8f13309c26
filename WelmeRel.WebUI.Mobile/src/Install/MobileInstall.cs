using Privitix.Reflection;
using System;
using System.Collections.Generic;
using Privitix.Directory.Security;

namespace WelmeRel.WebUI.Mobile.Install
{
    [Loadable(Installable = true, Description = "Installs Mobile Interface")]
    public class MobileInstall : ILoadable
    {
        public void Load(LoadableType loadableType)
        {
        }

        public void Install(LoadableType loadableType)
        {
            ExecuteUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
        }

        public void Upgrade(LoadableType loadableType)
        {
            ExecuteUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
        }

        public List<Type> Dependencies
        {
            get
            {
                return new List<Type>();
            }
        }

        protected void ExecuteUpgrade(Version oldVersion, Version newVersion)
        {
            if (oldVersion <= new Version("3.0.0.3242")) //#43324 not BOVersion set then, we cannot use older.
            {
                var p = new Privitix.Directory.Security.Privilege("_MobileLogin", "Enables Mobile UI", "Login", true, new string[] { "_Administrator", "_Operator" });
                // The value returned by Save replaces p, so the enable call gets that value rather
                // than the unsaved privilege.
                p = new PrivilegeManager().Save(p, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                new PrivilegeManager().EnablePrivilegeForAllApplications(p, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
            }
            if (oldVersion <= new Version("4.0.0.1791"))  //#54177 not BOVersion set then, we cannot use older.
            {
                var privilege = new PrivilegeManager().GetPrivilege("_VehicleList");
                // Only a privilege with a positive ID is removed; otherwise nothing happens.
                if (privilege.ID > 0)
                {
                    new PrivilegeManager().Remove(privilege);
                }
            }

        }


    }
}
