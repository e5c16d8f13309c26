using Privitix.Reflection;
using WelmeRel.Online.Net.Providers;
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.DAO;
using Ionic.Zip;

namespace WelmeRel.Online.Net.Email
{
    /// <summary>
    /// Provider for blocking email functionality.
    /// </summary>
    [Loadable(Installable = true, Description = "Block Email provider. Blocks the email forwarded through.")]
    public class BlockEmailProvider : EmailRouteProvider
    {
        /// <summary>
        /// Installs the email route provider
        /// </summary>
        /// <param name="typeInfo"></param>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
        }

        /// <summary>
        /// Nothing to start or stop, because this route never opens a mail connection.
        /// </summary>
        protected override void DoStart()
        {
        }
        protected override void DoStop()
        {
        }

        /// <summary>
        /// Throws a QueueFatalError.
        /// </summary>
        /// <param name="message"></param>
        public override void SendEmail(EmailMessage message)
        {
            // A QueueFatalError marks the send as permanently failed, so every email that reaches
            // this route is rejected. The message names the provider instance that blocked it.
            throw new Privitix.Message.QueueFatalError(string.Format("Email is blocked by {0} ({1})", 
                nameof(BlockEmailProvider), Name));
        }

        /// <summary>
        /// Path to user interface
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get
            {
                return "~/WebControls/Providers/Controls/BlockEmailProviderControl.ascx";
            }
        }
    }
}
