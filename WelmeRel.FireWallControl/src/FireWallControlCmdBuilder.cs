using Privitix.Directory;
using Privitix.DAO;
using Privitix.Nmea;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using NLog;

namespace WelmeRel.FireWallControl
{
    /// <summary>
    /// Builder class that can be used to build a _FireWallCMD command.
    /// </summary>
    public class FireWallControlCmdBuilder : FRCMD
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public FireWallControlCmdBuilder()
            : base(null, "_FireWallCMD", ParameterType.Nmea, 0, null)
        {
            // The route is set in the constructor, so every built command is addressed before any
            // FRVAL sentence is added.
            this.m_SetRoute();
        }

        #endregion
        /// <summary>
        /// Adds a new FRVAL sentence to the command.
        /// </summary>
        /// <param name="val">The FRVAL sentence to add.</param>
        public void AddFRVal(FRVAL val)
        {
            // AddSentence is a NmeaBase method.
            AddSentence(val.ToSentence());
        }

        #region Private methods

        /// <summary>
        /// Routes the command over tcp to the "_BATCHCMDDEVICE" device owned by the batch-command
        /// user, within the current session's application. The route uses the ID of whatever device
        /// the lookup loads.
        /// </summary>
        private void m_SetRoute()
        {            
            WelmeRel.Online.GateUser user = new GateUser();
            user.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);
            
            WelmeRel.Online.Directory.Device deviceBatchCmdScripts = new Device();
            deviceBatchCmdScripts.LoadByNameAndOwner("_BATCHCMDDEVICE", user);

            base.SetRoute(new ROUTE("device", deviceBatchCmdScripts.ID.ToString(), "tcp", Session.CurrentSession.ApplicationID));
            
        }
        #endregion
    }
    }
