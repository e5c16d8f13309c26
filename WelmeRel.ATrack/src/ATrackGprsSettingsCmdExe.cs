/*
 * ATrack executor for the outgoing _GprsSettings command. It never sends anything, because Execute
 * always throws a GateCmdException telling the user to use Template Commands. RequiresAck is
 * false.
 */
using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.ATrack
{
    /// <summary>
    /// Executor for outgoing command _GprsSettings.
    /// </summary>
    [Loadable(Installable = true, 
        Description = "ATrack implementation of _GprsSettings. Informs user to use Template Commands.")]
    public class ATrackGprsSettingsCmdExe : GprsSettingsCmdExe
    {
        #region Implementation of GateCmdExe

        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        protected override void Execute()
        {
            throw new GateCmdException("Use Template Commands.");
        }

        /// <summary>
        /// Same namespace string that ATrackDeviceDefinition returns as NamespaceName.
        /// </summary>
        public override string Namespace
        {
            get
            {
                return "ATrack";
            }
        }

        #endregion
    }
}
