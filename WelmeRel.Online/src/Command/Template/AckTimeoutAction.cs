/*
 * The three actions for an acknowledgement timeout: cancel the command, retry the step, or skip
 * it.
 */
namespace WelmeRel.Online.Command.Template
{
    public enum AckTimeoutAction
    {
        CancelCmd = 0,
        RetryStep = 1,
        SkipStep = 2
    }
}
