/*
 * Exposes a "commands" object to scripts, bound to a single application id. Each method forwards
 * to a CommandScriptFacade, either to one device or routed to all suitable devices of a user.
 */
using WelmeRel.Directory;
using Privitix.Directory;
using WelmeRel.Online.Scripting;

namespace WelmeRel.AppScript.Service
{
    [TopEditorObject("commands")]
    public class CommandServiceExposable : Exposable
    {
        #region Member Variables.
        readonly CommandScriptFacade m_facade = new CommandScriptFacade();
        int _iApplicationID;
        #endregion

        #region Methods
        public CommandServiceExposable(int iApplicationID)
        {
            _iApplicationID = iApplicationID;
        }

        [EditorDescription("Sends a command with arguments to a device. Examples:\r\ncommands.send(123, 'SomeCommand');\r\ncommands.send(123, 'OtherCommandWithTwoArgs', '12, 34');")]
        public void send(int iDeviceID, string strCmdName, string strCmdArgs) 
        {
            // Arguments are wrapped into one call string. For example, send(123, "X", "12, 34")
            // sends "X(12, 34)" to device 123.
            m_facade.ExecuteOutgoingCommandWithArgs(_iApplicationID, iDeviceID, strCmdName + "(" + strCmdArgs + ")");
        }

        [EditorDescription("Sends a command with arguments to a user. If the user have multiple devices supporting the command, it will be sent to all. Examples:\r\ncommands.sendToUser(123, 'SomeCommand');\r\ncommands.sendToUser(123, 'OtherCommandWithTwoArgs', '12, 34');")]
        public void sendToUser(int iUserID, string strCmdName, string strCmdArgs) 
        {
            // Here the name and the arguments are passed separately, and the facade routes the
            // command to the user's devices.
            m_facade.RouteOutgoingCommandToUser(_iApplicationID, iUserID, strCmdName, strCmdArgs);
        }
        #endregion

    }
}
