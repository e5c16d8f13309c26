/*
 * Builds a _PushUpdatedUser command that carries one UserID value, which PushUpdatedUserCmdExe
 * reads back from the FRVAL named UserID.
 */
using Privitix.Nmea;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Command
{
    public class PushUpdatedUserCmdBuilder : FRCMD
    {
        public PushUpdatedUserCmdBuilder(int iUserID) : base(null, PushUpdatedUserCmdExe.CommandName, 0)
        {        
            this.AddSentence(new FRVAL("UserID", iUserID));
        }        
    }
}
