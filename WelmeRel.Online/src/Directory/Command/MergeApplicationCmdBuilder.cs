using Privitix.Templating;

namespace WelmeRel.Online.Directory.Command
{
    /// <summary>
    /// Command that will merge applications using the <see cref="MergeApplicationCmdExe"/> command to do it.
    /// </summary>
    /// <seealso cref="MergeApplicationCmdExe"/>
    public class MergeApplicationCmdBuilder : Privitix.Nmea.FRCMD
    {
        /// <summary>
        /// Constructs the command builder and prepares the command for execution.
        /// </summary>
        /// <param name="iSourceApplicationID">Application ID to be merged</param>
        /// <param name="iTargetApplicationID">ApplicationID of the application that will be the template</param>
        /// <param name="strBaseUrl">Used for merging linkdefinitions</param>
        public MergeApplicationCmdBuilder(int iSourceApplicationID, int iTargetApplicationID, string strBaseUrl) : this(iSourceApplicationID, iTargetApplicationID, strBaseUrl, TemplateMode.MergeToExisting)
        {
        }

        /// <summary>
        /// Builds a _MergeApplication command routed to the batch command device, which is owned by
        /// the batch command user.
        /// </summary>
        public MergeApplicationCmdBuilder(int iSourceApplicationID, int iTargetApplicationID, string strBaseUrl, TemplateMode mode)
            : base(null, "_MergeApplication", Privitix.Nmea.ParameterType.Nmea, 0, null)
        {
            GateUser user = new GateUser();
            // The batch command user must exist, because its _BATCHCMDDEVICE gives the route
            // target.
            user.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);
            Device device = new Device();
            device.LoadByNameAndOwner("_BATCHCMDDEVICE", user);
            // The route carries the calling session's application ID.
            Privitix.Nmea.ROUTE route = new Privitix.Nmea.ROUTE("device", device.ID.ToString(), "tcp", Privitix.Directory.Session.CurrentSession.ApplicationID);
            this.SetRoute(route);

            Privitix.Nmea.FRVAL frval = new Privitix.Nmea.FRVAL("SourceApplicationID", iSourceApplicationID);
            this.AddSentence(frval.ToSentence());
            frval = new Privitix.Nmea.FRVAL("TargetApplicationID", iTargetApplicationID);
            this.AddSentence(frval.ToSentence());
            frval = new Privitix.Nmea.FRVAL("BaseUrl", strBaseUrl);
            this.AddSentence(frval.ToSentence());
            // Mode is sent by enum name. MergeApplicationCmdExe reads it back with Enum.Parse, so
            // the names must match on both sides.
            frval = new Privitix.Nmea.FRVAL("Mode", mode.ToString());
            this.AddSentence(frval.ToSentence());
        }
    }
}
