/*
 * Describes the BuddyTracker application to the installer: a fixed name and description, and
 * BuddyTrackerApplication as the type to create. During setup from an old enough version, it saves
 * the four privileges that BuddyTrackerApplication.InstallPrivileges later attaches to role tags.
 */
#region

using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

#endregion

namespace WelmeRel.BuddyTracker
{
    [LoadableAttribute(Installable = true)]
    [Privitix.Serialization.SerializeAttribute]
    public class BuddyTrackerApplicationDefinition : ApplicationDefinition
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region properties
        [Privitix.Serialization.SerializeAttribute]
        public override string Name
        {
            get { return "BuddyTracker"; }
        }

        [Privitix.Serialization.SerializeAttribute]
        public override string Description
        {
            get { return "Basic real time tracking. Development of this application is discontinued"; }
        }

        public override System.Type ApplicationType
        {
            get { return typeof(BuddyTrackerApplication); }
        }

        protected override void SetupPrivileges(System.Version oldVersion, System.Version newVersion)
        {
            try
            {
                // 3.0.0.2669 or older saves the privileges, while 3.0.0.2670 and newer skip this.
                // Each privilege is saved with a fixed GUID under the application type's full
                // name.
                if (oldVersion <= new System.Version("3.0.0.2669"))
                {
                    var pManager = new Privitix.Directory.Security.PrivilegeManager();
                    pManager.Save(new Privitix.Directory.Security.Privilege("_ReadTrackOwner", null, "Tracks", true), ApplicationType.FullName, new System.Guid("{98AD1B4C-5A8E-4981-9D06-D96D5CC58B0E}"));
                    pManager.Save(new Privitix.Directory.Security.Privilege("_EditTrackOwner", null, "Tracks", true), ApplicationType.FullName, new System.Guid("{63F1ADF9-BADF-4823-B47E-149EC7AD145E}"));
                    pManager.Save(new Privitix.Directory.Security.Privilege("_DeviceLogin", null, "Login", true), ApplicationType.FullName, new System.Guid("{572004A1-A6F9-4f32-ACD2-8FB64ABBE6D3}"));
                    pManager.Save(new Privitix.Directory.Security.Privilege("_WebLogin", null, "Login", true), ApplicationType.FullName, new System.Guid("{DF940521-76F3-4279-BB44-92EAC37BBB97}"));
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged twice and not rethrown, so setup carries on after a failed
                // save.
                m_nlog.ErrorException(e.GetType().FullName, e);
                m_nlog.Error("Error while installing privileges. Message: {0}", e.Message);
            }
        }
        #endregion
    }
}
