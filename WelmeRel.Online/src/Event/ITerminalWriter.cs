/*
 * Contract for writing a sender object and an argument object to a terminal.
 */
namespace WelmeRel.Online.Event
{
    public interface ITerminalWriter
    {
        void WriteToTerminal(object oSender, object oArgument);
    }
}
