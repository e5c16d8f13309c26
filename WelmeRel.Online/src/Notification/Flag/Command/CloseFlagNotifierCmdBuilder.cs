using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Notification.Command;

namespace WelmeRel.Online.Notification.Flag.Command
{
    /// <summary>
    /// Use this command in a script to close messages
    /// </summary>
    public class CloseFlagNotifierCmdBuilder : FRCMD
    {
        // We use the _ in order to prevent any users from writing _CloseFlagNotifier 
        // in their device command and thus closing notifications
        public CloseFlagNotifierCmdBuilder(string strOperation, int iUserID)
            : base(null, "_CloseFlagNotifier", ParameterType.Nmea, 0, null)
        {
            // Operation, name of operation to close
            AddSentence(new FRVAL("Operation", strOperation).ToSentence());
            // UserID for owner of operation
            AddSentence(new FRVAL("UserID", iUserID).ToSentence());
        }
    }
}
