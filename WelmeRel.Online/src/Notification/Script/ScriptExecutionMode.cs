/*
 * When a notifier script runs: at event start, while pending, or at finish. The values are
 * distinct powers of two, and each member carries a Description key string.
 */
using System.ComponentModel;

namespace WelmeRel.Online.Notification.Script
{
    public enum ScriptExecutionMode
    {
        [Description("NOTIFIER_SCRIPT_WHEN_START")]
        EventStart = 1,
        [Description("NOTIFIER_SCRIPT_WHEN_PENDING")]
        EventPending = 2,
        [Description("NOTIFIER_SCRIPT_WHEN_FINISH")]
        EventFinish = 4
    }
}
