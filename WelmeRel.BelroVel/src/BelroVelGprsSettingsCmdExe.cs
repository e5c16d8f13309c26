using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net;
using WelmeRel.Online;
using Privitix.Reflection;

namespace WelmeRel.BelroVel
{
    /* ++ GPRS Setting Instruction ++ 
     a) Syntax： S06+数传参数设定，共256个字符
     b) Functional description：Users can visit by WEB Server. first set up TCP connection, then obtain 
        data format authentication statement through secondary function configuration information, 
        finally set the Center data parameters.
     c) Example： setting the server IP address data parameters on the 
                equipment(This is HEX form):
                5457533036F2EA…D1ECC847F4830 0D0A
     d) Return：TWS06OK
    */ 
    [Loadable(Installable = true, Description = "BelroVel implementation of _GprsSettings. Informs user to use Template Commands.")]
    public class BelroVelGprsSettingsCmdExe : GprsSettingsCmdExe
    {
        /// <summary>
        /// This command is not sent by this path. It always fails with GateCmdException, pointing
        /// the user to template commands.
        /// </summary>
        protected override void Execute()
        {
            throw new GateCmdException("Use Template Commands.");
        }
        
        /// <summary>
        /// No acknowledgement is awaited, since nothing is sent.
        /// </summary>
        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override string Namespace
        {
            get
            {
                return "BelroVel";
            }
        }
    }
}
