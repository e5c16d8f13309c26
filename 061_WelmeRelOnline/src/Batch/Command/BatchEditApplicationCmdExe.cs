using Privitix.Directory;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Batch.Command
{
    /// <summary>
    /// The command "_BatchEditApplication" (built by BatchEditApplicationCmdBuilder, queued on the
    /// batch command device): the lookup of its latest queue item for one application.
    /// </summary>
    public class BatchEditApplicationCmdExe
    {
        /// <summary>
        /// The latest queued _BatchEditApplication command that names the application, or null.
        /// </summary>
        static public CmdQueueItemBag GetLatestItem(int iApplicationID)
        {
            var user = new GateUser();
            user.LoadByUsername(Privitix.Directory.User.BATCHCMD_USERNAME);
            var reader = new CmdQueueItemReader();
            // NOTE: as in MergeApplicationCmdExe.GetLatestItem, the expression is applied to one
            // sentence of the command, so the latest command naming this application is found.
            return reader.GetLatestItem(user.ID, "_BatchEditApplication", "$FRVAL,Application," + iApplicationID + "%");
        }
    }
}
