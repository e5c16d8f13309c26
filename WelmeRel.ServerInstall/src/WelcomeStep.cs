namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Work of the welcome step, like InstallStep for the install page; the setup creates one with the
    /// welcome page. Its work (mode choice, loading the config templates) is done by the welcome page's
    /// handlers in WelmeRelServerSetup, so it has no members.
    /// </summary>
    public class WelcomeStep
    {
    }
}
