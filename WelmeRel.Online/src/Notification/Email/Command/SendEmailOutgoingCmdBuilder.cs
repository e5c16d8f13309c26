using Privitix.Nmea;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Online.Notification.Email.Command
{
    /// <summary>
    /// Helper class that can be used when building email commands.
    /// </summary>
    public class SendEmailOutgoingCmdBuilder : FRCMD
    {
        /// <summary>
        /// It is the responsibility of the client to make sure 
        /// the To string is valid before creating the command.
        /// </summary>
        public SendEmailOutgoingCmdBuilder(string from, string to, string subject, string body, bool isBodyHtml)
            : base(null, "_SendEmailOutgoingCmd", ParameterType.Nmea)
        {
            // Routed to the admin user's _CMDDEVICE over tcp; loading fails if that user or device
            // is missing.
            SetRoute();

            this.AddSentence(new FRVAL("from", from).ToSentence());
            this.AddSentence(new FRVAL("to", to).ToSentence());
            this.AddSentence(new FRVAL("subject", subject).ToSentence());

            // Bodies over 220 characters are split into body1 and body2; anything past 440
            // characters still goes in body2, so nothing is lost. E.g. 300 chars gives 220 + 80.
            if (body.Length > 220)
            {
                this.AddSentence(new FRVAL("body1", body.Substring(0, 220)).ToSentence());
                this.AddSentence(new FRVAL("body2", body.Substring(220)).ToSentence());
            }
            else
            {
                this.AddSentence(new FRVAL("body1", body).ToSentence());
            }
            this.AddSentence(new FRVAL("isBodyHtml", isBodyHtml).ToSentence());
        }

        private void SetRoute()
        {
            GateUser adminUser = new GateUser();
            adminUser.LoadByUsername(User.CMD_USERNAME);
            Device cmdDevice = new Device();
            cmdDevice.LoadByNameAndOwner("_CMDDEVICE", adminUser);
            base.SetRoute(new ROUTE("device", cmdDevice.ID.ToString(), "tcp"));
        }
	}
}
