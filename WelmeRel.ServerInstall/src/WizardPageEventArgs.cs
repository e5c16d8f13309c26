using System.ComponentModel;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Arguments of a wizard page's Next and Back events; Cancel keeps the wizard on the page.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
    }
}
